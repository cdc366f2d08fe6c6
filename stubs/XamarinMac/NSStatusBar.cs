// Stands in for macOS AppKit (Xamarin.Mac): the tray (status bar) item and its menu, images,
// notifications and the workspace, printed to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using Foundation;

namespace AppKit
{
	public class NSStatusBar : NSObject
	{
		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar ();
		internal readonly List<NSStatusItem> Items = new List<NSStatusItem> ();

		/// <summary>
		/// The length argument is ignored here and no item appears on screen, unlike AppKit, where
		/// it sets the item's width in the menu bar.
		/// </summary>
		public NSStatusItem CreateStatusItem (double length)
		{
			var item = new NSStatusItem ();
			Items.Add (item);
			return item;
		}
	}

	public class NSStatusItem : NSObject
	{
		NSImage _image;
		string _toolTip;

		public NSMenu Menu { get; set; }
		public bool HighlightMode { get; set; }

		public NSImage Image {
			get { return _image; }
			set { _image = value; Console.WriteLine ("[tray] icon " + (value == null ? "(none)" : value.Name)); }
		}

		public string ToolTip {
			get { return _toolTip; }
			set { _toolTip = value; Console.WriteLine ("[tray] tooltip " + value); }
		}
	}

	public class NSMenu : NSObject
	{
		internal readonly List<NSMenuItem> Items = new List<NSMenuItem> ();

		public NSMenu () { }
		public NSMenu (NSCoder coder) { }

		public void AddItem (NSMenuItem item) { Items.Add (item); }
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem (string title) { Title = title; }

		public static NSMenuItem SeparatorItem { get { return new NSMenuItem (string.Empty) { IsSeparator = true }; } }

		public string Title { get; set; }
		public NSMenu Submenu { get; set; }
		public NSCellStateValue State { get; set; }
		public event EventHandler Activated;
		internal bool IsSeparator { get; private set; }

		internal void Activate () { Activated?.Invoke (this, EventArgs.Empty); }
	}

	public class NSImage : NSObject
	{
		public string Name { get; private set; }

		/// <summary>The image file of that name in the app's resources, or null.</summary>
		public static NSImage ImageNamed (string name)
		{
			return File.Exists (Path.Combine (NSBundle.MainBundle.ResourcePath, name)) ? new NSImage { Name = name } : null;
		}
	}

	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();

		public bool OpenFile (string path)
		{
			Console.WriteLine ("[workspace] open " + path);
			return File.Exists (path) || Directory.Exists (path);
		}
	}

	public class NSUserNotification : NSObject
	{
		public const string NSUserNotificationDefaultSoundName = "DefaultSoundName";
		public string Title { get; set; }
		public string InformativeText { get; set; }
		public NSDate DeliveryDate { get; set; }
		public string SoundName { get; set; }
	}

	public class NSUserNotificationCenter : NSObject
	{
		public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter ();

		public Func<NSUserNotificationCenter, NSUserNotification, bool> ShouldPresentNotification { get; set; }

		/// <summary>
		/// Prints at once and ignores DeliveryDate, unlike AppKit, which delivers the notification
		/// at that date.
		/// </summary>
		public void ScheduleNotification (NSUserNotification notification)
		{
			Console.WriteLine ("[notification] " + notification.Title + ": " + notification.InformativeText);
		}
	}
}
