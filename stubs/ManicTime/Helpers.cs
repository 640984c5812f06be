// Stand-in for ManicTime's day, day-start-shift, colour, thread, report-text and password helpers.
using System.Security.Cryptography;
using System.Text;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace Finkit.ManicTime.Common
{
    public static class Constants
    {
        public const string SourceIdSeparator = "/";
    }

    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>Encrypts the passwords that timelines store.</summary>
    public interface IPE
    {
        string Encrypt(string text);
        string Decrypt(string encryptedText);
    }

    /// <summary>AES with the host's fixed key; the text is Base64.</summary>
    public class PasswordEncryption : IPE
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("ManicTime host stand-in key"));

        public string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            var encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(encrypted).ToArray());
        }

        public string Decrypt(string encryptedText)
        {
            var data = Convert.FromBase64String(encryptedText);
            using var aes = Aes.Create();
            aes.Key = Key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte red, byte green, byte blue) => unchecked((int)0xFF000000) | red << 16 | green << 8 | blue;

        /// <summary>"#rrggbb" or "#aarrggbb" as an ARGB value.</summary>
        public static int ToArgb(string color)
        {
            var value = Convert.ToUInt32(color.TrimStart('#'), 16);
            return unchecked((int)(color.TrimStart('#').Length <= 6 ? value | 0xFF000000 : value));
        }
    }

    public static class RandomColorGenerator
    {
        /// <summary>A colour picked at random, always the same for the same key.</summary>
        public static int GetRandomColor(string key)
        {
            var seed = 17;
            foreach (var character in key)
                seed = unchecked(seed * 31 + character);
            var random = new Random(seed);
            return ColorHelper.RgbValuesToColor((byte)random.Next(40, 220), (byte)random.Next(40, 220), (byte)random.Next(40, 220));
        }
    }

    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset value) => value.ToString("o");
    }

    public static class EnumerableHelper
    {
        public static void Each<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>How long after midnight a day starts.</summary>
    public readonly struct DayStartShift
    {
        private readonly TimeSpan _value;

        public DayStartShift(TimeSpan value)
        {
            _value = value;
        }

        public static explicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift._value;
    }

    public static class DayStartShiftExtensions
    {
        /// <summary>The setting "DayStartShift" (a time span), zero when not set.</summary>
        public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) => new(snapshot.Get<TimeSpan>("DayStartShift"));

        /// <summary>The day that a local time belongs to.</summary>
        public static DateTime AsStartDate(this DateTime localTime, TimeSpan dayStartShift) => (localTime - dayStartShift).Date;

        /// <summary>A local time on the clock of days that start at midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime localTime, TimeSpan dayStartShift) => localTime - dayStartShift;
    }

    public static class DateTimeHelper
    {
        /// <summary>The day of a time on the clock of days that start at midnight.</summary>
        public static DateTime FromUnshiftedDateTime(DateTime dateTime) => dateTime.Date;
    }

    /// <summary>Days given as day numbers (DateOnly.DayNumber).</summary>
    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(int date, TimeSpan dayStartShift) => DateOnly.FromDayNumber(date).ToDateTime(TimeOnly.MinValue) + dayStartShift;

        public static DateTime AsEndDateTime(int date, TimeSpan dayStartShift) => AsStartDateTime(date + 1, dayStartShift);
    }
}

namespace Finkit.ManicTime.Shared.Helpers.Dates
{
    public static class DateTimeHelpers
    {
        public static DateTime LocalDateToLocalDateTime(int date, TimeSpan dayStartShift) => WindowsDayStartShiftHelper.AsStartDateTime(date, dayStartShift);
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    public static class DayEnumeratorHelpers
    {
        /// <summary>The activities that fetch gives for the host's day start shift, fetched when enumerated.</summary>
        public static IEnumerable<Activity> EnumerateByDays(Func<TimeSpan, IEnumerable<Activity>> fetch)
        {
            var dayStartShift = GlobalAppSettings.Current?.GetSnapshot().GetDayStartShift() ?? default;
            foreach (var activity in fetch((TimeSpan)dayStartShift))
                yield return activity;
        }
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class ActivityReportActivityDisplayExtensions
    {
        public static string GetPluginDetailsDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

        public static string GetPluginTooltipDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : description;
    }
}
