// Stands in for macOS AppKit (Xamarin.Mac): the application, its main loop and modal sessions,
// and the typed lines on standard input that do what a person does on the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Foundation;

namespace AppKit
{
	public class NSApplication : NSObject
	{
		static NSApplication _shared;
		internal static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action> ();
		/// <summary>The thread of the main loop; null when none runs (as in tests).</summary>
		internal static Thread LoopThread;
		readonly Stack<NSWindow> _modal = new Stack<NSWindow> ();
		readonly HashSet<NSWindow> _stopped = new HashSet<NSWindow> ();

		public static NSApplication SharedApplication {
			get { return _shared ?? (_shared = new NSApplication ()); }
		}

		public NSApplicationDelegate Delegate { get; set; }

		internal bool InModal { get { return _modal.Count > 0; } }

		/// <summary>The window that typed lines act on: that of the innermost modal session.</summary>
		internal NSWindow KeyWindow { get { return _modal.Count > 0 ? _modal.Peek () : null; } }

		public static void Init ()
		{
			_shared = SharedApplication;
		}

		/// <summary>Loads MainMenu, tells the delegate the app has launched, then runs the main loop.</summary>
		public static void Main (string[] args)
		{
			LoopThread = Thread.CurrentThread;
			NSBundle.LoadNib ("MainMenu", SharedApplication);
			new Thread (ReadInput) { IsBackground = true }.Start ();
			SharedApplication.Delegate?.DidFinishLaunching (new NSNotification ());
			Pump (() => false);
		}

		static void ReadInput ()
		{
			string line;
			while ((line = Console.ReadLine ()) != null)
				TypeLines (line);
		}

		/// <summary>
		/// Queues lines as a person types them; the main or modal loop performs them. Without a main
		/// loop (as in tests) and outside a modal session, they are performed now, with the work queued before them.
		/// </summary>
		public static void TypeLines (params string[] lines)
		{
			foreach (var line in lines)
				Queue.Add (() => TypedLine.Perform (line));
			if (LoopThread == null && !SharedApplication.InModal)
				Pump (() => false);
		}

		/// <summary>Runs queued work until done; without a main loop it stops when nothing is queued.</summary>
		static void Pump (Func<bool> done)
		{
			while (!done ()) {
				Action work;
				if (LoopThread == null) {
					if (!Queue.TryTake (out work))
						return;
				} else
					work = Queue.Take ();
				work ();
			}
		}

		public int RunModalForWindow (NSWindow window)
		{
			_modal.Push (window);
			try {
				window.Show ();
				Pump (() => _stopped.Contains (window));
			} finally {
				_modal.Pop ();
			}
			return _stopped.Remove (window) ? -1000 : -1001;
		}

		public void StopModal ()
		{
			if (_modal.Count > 0)
				_stopped.Add (_modal.Peek ());
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void DidFinishLaunching (NSNotification notification) { }
	}

	/// <summary>The typed lines: what a person does with the tray menu and the front window.</summary>
	static class TypedLine
	{
		const string Help = "lines: menu [TITLE[/SUBMENU TITLE]] | set OUTLET VALUE | press ACTION: | select ROW | doubleclick ROW COLUMN | choose FILE... | cancel";

		internal static void Perform (string line)
		{
			if (Console.IsInputRedirected)
				Console.WriteLine ("> " + line);
			var parts = line.Trim ().Split (new[] { ' ' }, 2);
			var arg = parts.Length > 1 ? parts[1].Trim () : string.Empty;
			var window = NSApplication.SharedApplication.KeyWindow;
			var table = window?.Views.OfType<NSTableView> ().FirstOrDefault ();
			int row;
			switch (parts[0]) {
			case "":
				return;
			case "menu":
				Menu (arg);
				return;
			case "set":
				var nameValue = arg.Split (new[] { ' ' }, 2);
				var view = window?.Views.FirstOrDefault (v => v.OutletName == nameValue[0]);
				var value = nameValue.Length > 1 ? nameValue[1] : string.Empty;
				if (view is NSButton button)
					button.State = (value == "on" || value == "1" || value == "yes") ? NSCellStateValue.On : NSCellStateValue.Off;
				else if (view is NSComboBox combo)
					combo.Type (value);
				else if (view is NSTextField field)
					field.StringValue = value;
				else
					Console.WriteLine ("no field " + nameValue[0] + " in the front window");
				return;
			case "press":
				var control = window?.Views.OfType<NSControl> ().FirstOrDefault (c => c.ActionSelector == arg);
				if (control != null)
					control.SendAction ();
				else
					Console.WriteLine ("no control with action " + arg + " in the front window");
				return;
			case "select":
				if (table != null && int.TryParse (arg, out row))
					table.SelectedRow = row;
				else
					Console.WriteLine ("no table row " + arg);
				return;
			case "doubleclick":
				var rowColumn = arg.Split (new[] { ' ' }, 2);
				var columns = table?.TableColumns () ?? new NSTableColumn[0];
				var column = Array.FindIndex (columns, c => c.Title == (rowColumn.Length > 1 ? rowColumn[1] : null));
				if (table != null && int.TryParse (rowColumn[0], out row) && column >= 0)
					table.DoubleClickAt (row, column);
				else
					Console.WriteLine ("no table cell " + arg);
				return;
			case "choose":
			case "cancel":
				if (window is NSOpenPanel panel)
					panel.Answer (parts[0] == "choose" ? arg.Split (new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : null);
				else
					Console.WriteLine ("no open panel");
				return;
			default:
				Console.WriteLine (Help);
				return;
			}
		}

		/// <summary>Shows the tray menu, or chooses an item by its title path (submenus split by '/').</summary>
		static void Menu (string path)
		{
			var menu = NSStatusBar.SystemStatusBar.Items.Select (i => i.Menu).FirstOrDefault (m => m != null);
			if (path.Length == 0) {
				Console.WriteLine ("[tray menu]");
				Print (menu, "  ");
				return;
			}
			NSMenuItem item = null;
			foreach (var title in path.Split ('/')) {
				item = menu?.Items.FirstOrDefault (i => !i.IsSeparator && string.Equals (i.Title, title.Trim (), StringComparison.OrdinalIgnoreCase));
				menu = item?.Submenu;
			}
			if (item == null)
				Console.WriteLine ("no menu item " + path);
			else
				item.Activate ();
		}

		static void Print (NSMenu menu, string indent)
		{
			foreach (var item in menu?.Items ?? new List<NSMenuItem> ()) {
				Console.WriteLine (indent + (item.IsSeparator ? "---" : (item.State == NSCellStateValue.On ? "* " : "") + item.Title));
				Print (item.Submenu, indent + "  ");
			}
		}
	}
}
