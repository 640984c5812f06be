using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Shared;

public static class images
{
    /// <summary>A blank 16x16 PNG in place of the Outlook calendar icon.</summary>
    public static byte[] OutlookCalendarIcon { get; } = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAEklEQVR42mNgGAWjYBSMAggAAAQQAAGvRYgsAAAAAElFTkSuQmCC");
}

public static class Colors
{
    public static int OutlookCalendarColor { get; } = ColorHelper.RgbValuesToColor(0, 114, 198);
}
