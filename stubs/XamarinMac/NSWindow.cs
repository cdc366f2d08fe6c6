// Stands in for macOS AppKit (Xamarin.Mac): window controllers, windows and their controls,
// printed to standard output as a screen would show them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Foundation;

namespace AppKit
{
	public enum NSCellStateValue { Mixed = -1, Off = 0, On = 1 }

	[Flags]
	public enum NSTableColumnResizing { None = 0, Autoresizing = 1, UserResizingMask = 2 }

	public class NSObjectController : NSObject
	{
	}

	public class NSWindowController : NSObject
	{
		string _nibName;
		NSWindow _window;

		/// <summary>
		/// The handle is ignored here, unlike Xamarin.Mac, where this constructor wraps the native
		/// object it points to.
		/// </summary>
		public NSWindowController (IntPtr handle) { }
		public NSWindowController (NSCoder coder) { }
		public NSWindowController (string windowNibName) { _nibName = windowNibName; }

		/// <summary>Loads the nib on first read, as Cocoa does after the subclass constructor ran.</summary>
		public NSWindow Window {
			get {
				if (_window == null && _nibName != null) {
					var nib = _nibName;
					_nibName = null;
					Nib.Load (nib, this);
				}
				return _window;
			}
			set { _window = value; }
		}

		public void Close ()
		{
			Window?.Close ();
		}
	}

	public class NSWindow : NSObject
	{
		internal readonly List<NSView> Views = new List<NSView> ();
		bool _open;

		public NSWindow () { }
		public NSWindow (IntPtr handle) { }
		public NSWindow (NSCoder coder) { Title = coder.Decode ("title") ?? string.Empty; }

		public string Title { get; set; } = string.Empty;
		public bool ReleasedWhenClosed { get; set; }
		internal bool Visible { get; private set; }

		internal virtual void Show ()
		{
			_open = Visible = true;
			Console.WriteLine ("[window] " + Title);
			foreach (var line in Views.SelectMany (v => v.Describe ()))
				Console.WriteLine ("  " + line);
		}

		public void OrderOut (NSObject sender)
		{
			Visible = false;
		}

		/// <summary>
		/// ReleasedWhenClosed is never read here, unlike AppKit, which releases a window that has
		/// it set once the window closes.
		/// </summary>
		public void Close ()
		{
			Visible = false;
			if (_open)
				Console.WriteLine ("[window closed] " + Title);
			_open = false;
		}
	}

	public class NSView : NSObject
	{
		public NSView (NSCoder coder) { }

		/// <summary>The outlet that the nib connects to this view: the name typed lines use.</summary>
		internal string OutletName { get; set; }
		internal NSWindow HostWindow { get; set; }

		/// <summary>What the screen shows of this view inside its window.</summary>
		internal virtual IEnumerable<string> Describe ()
		{
			if (OutletName == null)
				return Enumerable.Empty<string> ();
			var content = Content ().ToList ();
			return content.Count == 0 ? content : new[] { OutletName + ":" }.Concat (content.Select (l => "  " + l));
		}

		internal virtual IEnumerable<string> Content ()
		{
			return Enumerable.Empty<string> ();
		}
	}

	public class NSControl : NSView
	{
		public NSControl (NSCoder coder) : base (coder) { }

		string _stringValue = string.Empty;

		public virtual string StringValue {
			get { return _stringValue; }
			set { _stringValue = value ?? string.Empty; }
		}

		/// <summary>The leading integer of the text, 0 when there is none.</summary>
		public int IntValue {
			get { int v; return int.TryParse (Regex.Match (StringValue, @"^\s*[-+]?\d+").Value, out v) ? v : 0; }
			set { StringValue = value.ToString (); }
		}

		internal NSObject Target { get; set; }
		internal string ActionSelector { get; set; }

		internal void SendAction ()
		{
			FindSelector (Target, ActionSelector).Invoke (Target, new object[] { this });
		}

		internal override IEnumerable<string> Describe ()
		{
			if (OutletName != null)
				yield return OutletName + ": " + StringValue;
		}
	}

	public class NSTextField : NSControl
	{
		public NSTextField (NSCoder coder) : base (coder) { }
	}

	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField (NSCoder coder) : base (coder) { }

		internal override IEnumerable<string> Describe ()
		{
			return base.Describe ().Select (l => OutletName + ": " + new string ('*', StringValue.Length));
		}
	}

	public class NSTextFieldCell : NSObject
	{
	}

	public class NSButton : NSControl
	{
		readonly bool _checkBox;

		public NSButton (NSCoder coder) : base (coder)
		{
			Title = coder.Decode ("title") ?? string.Empty;
			_checkBox = coder.Decode ("type") == "check";
			State = coder.Decode ("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
		}

		public string Title { get; set; }
		public NSCellStateValue State { get; set; }

		internal override IEnumerable<string> Describe ()
		{
			if (_checkBox)
				yield return (OutletName ?? Title) + ": [" + (State == NSCellStateValue.On ? "x" : " ") + "] " + Title;
			else if (ActionSelector != null)
				yield return "[" + Title + "] press " + ActionSelector;
		}
	}

	public class NSComboBox : NSTextField
	{
		readonly List<NSObject> _items = new List<NSObject> ();
		int _selected = -1;

		public NSComboBox (NSCoder coder) : base (coder) { }

		public void Add (NSObject value) { _items.Add (value); }

		public void SelectItem (int index)
		{
			_selected = index;
			StringValue = _items[index].ToString ();
		}

		public NSObject SelectedValue { get { return _selected >= 0 ? _items[_selected] : null; } }

		/// <summary>Typed text selects the list item it names; other text leaves nothing selected.</summary>
		internal void Type (string text)
		{
			StringValue = text;
			_selected = _items.FindIndex (i => i.ToString () == text);
		}

		internal override IEnumerable<string> Describe ()
		{
			return base.Describe ().Select (l => l + "  (list: " + string.Join (", ", _items) + ")");
		}
	}

	public class NSScrollView : NSView
	{
		public NSScrollView (NSCoder coder) : base (coder) { }

		public NSView DocumentView { get; set; }

		internal override IEnumerable<string> Content ()
		{
			return DocumentView == null || DocumentView.OutletName != null ? Enumerable.Empty<string> () : DocumentView.Content ();
		}
	}

	public class NSTextView : NSView
	{
		public NSTextView (NSCoder coder) : base (coder) { }

		public string Value { get; set; } = string.Empty;

		/// <summary>Reads an RTF file and shows its plain text.</summary>
		public bool FromRtfdFile (string path)
		{
			if (!File.Exists (path))
				return false;
			Value = RtfText (File.ReadAllText (path));
			return true;
		}

		internal override IEnumerable<string> Content ()
		{
			return Value.Split ('\n');
		}

		static string RtfText (string rtf)
		{
			var text = new StringBuilder ();
			var skipped = new Stack<bool> ();
			var skip = false;
			foreach (Match m in Regex.Matches (rtf, @"\\([a-z]+)(-?\d+)? ?|\\'([0-9a-fA-F]{2})|\\(.)|([{}])|([^\\{}\r\n]+)", RegexOptions.Singleline)) {
				var word = m.Groups[1].Value;
				if (m.Groups[5].Value == "{")
					skipped.Push (skip);
				else if (m.Groups[5].Value == "}")
					skip = skipped.Count > 0 && skipped.Pop ();
				else if (word == "fonttbl" || word == "colortbl" || word == "stylesheet" || word == "info" || m.Groups[4].Value == "*")
					skip = true;
				else if (skip)
					continue;
				else if (word == "par" || word == "line" || m.Groups[4].Value == "\n")
					text.Append ('\n');
				else if (word == "tab")
					text.Append ('\t');
				else if (m.Groups[3].Success)
					text.Append ((char)Convert.ToInt32 (m.Groups[3].Value, 16));
				else if (m.Groups[4].Success)
					text.Append (m.Groups[4].Value);
				else
					text.Append (m.Groups[6].Value);
			}
			return text.ToString ().Trim ();
		}
	}

	/// <summary>
	/// Declares no methods here, unlike Xamarin.Mac, whose class offers overridable row-count and
	/// cell-value methods.
	/// </summary>
	public class NSTableViewDataSource : NSObject
	{
	}

	public class NSTableColumn : NSObject
	{
		public NSTableColumn () { }
		public NSTableColumn (NSCoder coder)
		{
			Identifier = coder.Decode ("identifier");
			Title = coder.Decode ("title") ?? string.Empty;
		}

		public string Identifier { get; set; }
		public string Title { get; set; }
		public bool Editable { get; set; }
		public NSTableColumnResizing ResizingMask { get; set; }
	}

	public class NSTableView : NSControl
	{
		readonly List<NSTableColumn> _columns = new List<NSTableColumn> ();

		public NSTableView (NSCoder coder) : base (coder) { }

		public NSTableViewDataSource DataSource { get; set; }
		/// <summary>
		/// Stored but never read here, while in AppKit it decides whether the user may resize
		/// columns.
		/// </summary>
		public bool AllowsColumnResizing { get; set; }
		public int SelectedRow { get; internal set; } = -1;
		public int ClickedRow { get; private set; } = -1;
		public int ClickedColumn { get; private set; } = -1;
		public event EventHandler DoubleClick;

		public NSTableColumn[] TableColumns () { return _columns.ToArray (); }
		public void AddColumn (NSTableColumn column) { _columns.Add (column); }
		public void RemoveColumn (NSTableColumn column) { _columns.Remove (column); }

		/// <summary>Asks the data source again; an open window shows the new rows.</summary>
		public void ReloadData ()
		{
			if (HostWindow != null && HostWindow.Visible) {
				Console.WriteLine ("[table] " + HostWindow.Title);
				foreach (var line in Content ())
					Console.WriteLine ("  " + line);
			}
		}

		internal void DoubleClickAt (int row, int column)
		{
			ClickedRow = row;
			ClickedColumn = column;
			DoubleClick?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>The columns, then each row numbered, asked through the data source's selectors.</summary>
		internal override IEnumerable<string> Content ()
		{
			yield return "columns: " + string.Join (" | ", _columns.Select (c => c.Title));
			var rows = DataSource == null ? 0 : (int)FindSelector (DataSource, "numberOfRowsInTableView:").Invoke (DataSource, new object[] { this });
			var cell = FindSelector (DataSource, "tableView:objectValueForTableColumn:row:");
			for (var r = 0; r < rows; r++)
				yield return r + ": " + string.Join (" | ", _columns.Select (c => cell.Invoke (DataSource, new object[] { this, c, r })));
		}
	}

	public class NSOpenPanel : NSWindow
	{
		int _result;

		public string Prompt { get; set; }
		public string[] AllowedFileTypes { get; set; }
		public string[] Filenames { get; private set; } = new string[0];

		/// <summary>Waits for a typed 'choose FILE...' (1) or 'cancel' (0).</summary>
		public int RunModal ()
		{
			_result = 0;
			Title = Prompt;
			NSApplication.SharedApplication.RunModalForWindow (this);
			return _result;
		}

		internal override void Show ()
		{
			Console.WriteLine ("[open panel] " + Prompt + " (" + string.Join (", ", AllowedFileTypes ?? new string[0]) + "): choose FILE... or cancel");
		}

		/// <summary>Only existing files of the allowed types can be chosen, as in the panel.</summary>
		internal void Answer (string[] files)
		{
			var wrong = files?.FirstOrDefault (f => !File.Exists (f) || (AllowedFileTypes != null
				&& !AllowedFileTypes.Contains (Path.GetExtension (f).TrimStart ('.'), StringComparer.OrdinalIgnoreCase)));
			if (wrong != null) {
				Console.WriteLine ("cannot choose " + wrong);
				return;
			}
			Filenames = files?.Select (Path.GetFullPath).ToArray () ?? new string[0];
			_result = files == null ? 0 : 1;
			NSApplication.SharedApplication.StopModal ();
		}
	}

	public class NSAlert : NSObject
	{
		public string MessageText { get; set; }
		public string InformativeText { get; set; }

		/// <summary>Shows the alert; its only button (OK, 1000) counts as pressed.</summary>
		public int RunModal ()
		{
			Console.WriteLine ("[alert] " + MessageText + (string.IsNullOrEmpty (InformativeText) ? string.Empty : " - " + InformativeText));
			return 1000;
		}
	}
}
