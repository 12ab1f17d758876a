// Marketing stand-in: a plain stand-in for the WebBug marketing service of the desktop program (the manifest
// of its ads, tabs and share links, its share counts and share actions). There is no manifest here: the item
// lists are empty and the share actions do nothing.
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace WSUSDiagAgent.Controls
{
	public static class WebBug
	{
		public enum TextRelation
		{
			Overlay,
			ImageRightOfText,
			ImageLeftOfText,
			ImageAboveText,
			ImageBelowText
		}

		public class Item
		{
			public string Title { get; set; }
			public string Url { get; set; }
			public DateTime LastUpdated { get; set; }
		}

		public class ItemImage
		{
			public BitmapImage Image { get; set; }
			public TextRelation TextRelation { get; set; }
		}

		public static readonly Dictionary<string, Item> ActionItems = new Dictionary<string, Item>();
		public static readonly Dictionary<string, Item> ShareItems = new Dictionary<string, Item>();
		public static readonly Dictionary<string, Item> TabItems = new Dictionary<string, Item>();

		public static bool HasManifest
		{
			get { return false; }
		}

		public static void Initialize()
		{
		}

		public static void LoadManifestData()
		{
		}

		public static ItemImage GetImage(string name)
		{
			return null;
		}

		public static void SendShareCounts()
		{
		}

		public static void PerformShareAction(string name)
		{
		}
	}
}
