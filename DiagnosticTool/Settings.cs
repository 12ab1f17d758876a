/*
 * Wraps the user-scoped AppSettings in static properties. Each property reads or writes
 * AppSettings.Default directly, and changes reach disk only when SaveSettings runs. The class also
 * records, for each tab key, when that tab was last viewed, as "key|timestamp" entries in the
 * TabsLastViewed collection.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using WSUSDiagAgent.Properties;

namespace WSUSDiagAgent
{
	/// <summary>
	/// The settings of the diagnostic tool, kept between runs in the user's <see cref="AppSettings"/>.
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// Separates the tab key from its timestamp. FindTabEntry matches on the key plus this
		/// character, so the key "Tab" does not match an entry "Tab2|…".
		/// </summary>
		private const char TabDateSeparator = '|';

		public static int WindowX
		{
			get { return AppSettings.Default.WindowX; }
			set { AppSettings.Default.WindowX = value; }
		}

		public static int WindowY
		{
			get { return AppSettings.Default.WindowY; }
			set { AppSettings.Default.WindowY = value; }
		}

		public static bool RestoreWindowLoc
		{
			get { return AppSettings.Default.RestoreWindowLoc; }
			set { AppSettings.Default.RestoreWindowLoc = value; }
		}

		public static int LoggingLevel
		{
			get { return AppSettings.Default.LoggingLevel; }
			set { AppSettings.Default.LoggingLevel = value; }
		}

		public static bool ShowDebugWindowOnError
		{
			get { return AppSettings.Default.ShowDebugWindowOnError; }
			set { AppSettings.Default.ShowDebugWindowOnError = value; }
		}

		public static bool SoftwareGraphicsOverride
		{
			get { return AppSettings.Default.SoftwareGraphicsOverride; }
			set { AppSettings.Default.SoftwareGraphicsOverride = value; }
		}

		public static bool UseProxy
		{
			get { return AppSettings.Default.UseProxy; }
			set { AppSettings.Default.UseProxy = value; }
		}

		public static string ProxyAddress
		{
			get { return AppSettings.Default.ProxyAddress; }
			set { AppSettings.Default.ProxyAddress = value; }
		}

		public static string ProxyUsername
		{
			get { return AppSettings.Default.ProxyUsername; }
			set { AppSettings.Default.ProxyUsername = value; }
		}

		public static string ProxyPassword
		{
			get { return AppSettings.Default.ProxyPassword; }
			set { AppSettings.Default.ProxyPassword = value; }
		}

		public static bool ProxyWithAuthorization
		{
			get { return AppSettings.Default.ProxyWithAuthorization; }
			set { AppSettings.Default.ProxyWithAuthorization = value; }
		}

		public static void SaveSettings()
		{
			AppSettings.Default.Save();
		}

		/// <summary>
		/// Loads the stored settings, dropping the changes that were not saved.
		/// </summary>
		public static void CheckLoadSettings()
		{
			AppSettings.Default.Reload();
		}

		public static void MarkTabAsViewed(string tabKey)
		{
			// TabsLastViewed has no default value, so it is null until the first tab is marked; a
			// new collection is created for that case.
			var viewed = AppSettings.Default.TabsLastViewed ?? new StringCollection();
			var entry = FindTabEntry(viewed, tabKey);
			if (entry != null)
			{
				viewed.Remove(entry);
			}
			// The "o" round-trip format keeps the date kind and the fractional seconds, so
			// DateTabLastViewed parses back the same instant.
			viewed.Add(tabKey + TabDateSeparator + DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
			AppSettings.Default.TabsLastViewed = viewed;
			// Saving here also writes every other setting changed since the last save or reload.
			SaveSettings();
		}

		public static DateTime DateTabLastViewed(string tabKey)
		{
			var entry = FindTabEntry(AppSettings.Default.TabsLastViewed, tabKey);
			// Skips the key and one more character for the separator. A tab that was never viewed
			// returns DateTime.MinValue, so any real date compares as newer.
			return entry == null ? DateTime.MinValue : DateTime.Parse(entry.Substring(tabKey.Length + 1), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		private static string FindTabEntry(StringCollection viewed, string tabKey)
		{
			// Ordinal prefix match that returns the first entry found. A null collection gives
			// null.
			return viewed == null ? null : viewed.Cast<string>().FirstOrDefault(entry => entry.StartsWith(tabKey + TabDateSeparator, StringComparison.Ordinal));
		}
	}
}
