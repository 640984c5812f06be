/*
 * Timeline subclass that exposes typed accessors over the base Properties dictionary. Each getter
 * returns the type's default when its fixed string key is absent, and each setter writes under
 * that same key.
 */
using System;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarTimeline : Timeline
	{
		public int Color
		{
			get => GetPropertyValueOrDefault<int>("Color");
			set => Properties["Color"] = value;
		}

		/// <summary>
		/// A null value here makes the importer throw unless legacy credentials are stored.
		/// </summary>
		public string AccessToken
		{
			get => GetPropertyValueOrDefault<string>("AccessToken");
			set => Properties["AccessToken"] = value;
		}

		public int[] SerializedTokenCache
		{
			get => GetPropertyValueOrDefault<int[]>("SerializedTokenCache");
			set => Properties["SerializedTokenCache"] = value;
		}

		/// <summary>
		/// Kept as a string; nothing in this class parses or checks it.
		/// </summary>
		public string ValidUntilUtc
		{
			get => GetPropertyValueOrDefault<string>("ValidUntilUtc");
			set => Properties["ValidUntilUtc"] = value;
		}

		public string SerializedTokenCacheFormat
		{
			get => GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
			set => Properties["SerializedTokenCacheFormat"] = value;
		}

		public string ExchangeCalendarId
		{
			get { return GetPropertyValueOrDefault<string>("ExchangeCalendarId"); }
			set { Properties["ExchangeCalendarId"] = value; }
		}

		public ExchangeCalendarTimeline(
			TimelineType timelineType,
			string typeName,
			string genericTypeName,
			Func<Timeline, string> getDefaultDisplayName) :
				base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
		{
		}
	}
}
