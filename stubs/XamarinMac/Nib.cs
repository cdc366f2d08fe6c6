// Stands in for macOS AppKit's nib loading (Xamarin.Mac): reads a Cocoa .xib file as XML, creates
// its objects, connects outlets and actions, then sends AwakeFromNib.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
	static class Nib
	{
		/// <summary>
		/// Only these element kinds become objects; any other element, such as an imageView, makes
		/// nothing and its connections are dropped, whereas AppKit creates every object in the nib.
		/// </summary>
		static readonly Dictionary<string, Type> Kinds = new Dictionary<string, Type> {
			{ "customObject", typeof (NSObject) }, { "window", typeof (NSWindow) }, { "menu", typeof (NSMenu) },
			{ "textField", typeof (NSTextField) }, { "secureTextField", typeof (NSSecureTextField) },
			{ "button", typeof (NSButton) }, { "comboBox", typeof (NSComboBox) }, { "scrollView", typeof (NSScrollView) },
			{ "tableView", typeof (NSTableView) }, { "tableColumn", typeof (NSTableColumn) }, { "textView", typeof (NSTextView) },
		};
		static Dictionary<string, Type> _registered;

		/// <summary>Loads Resources/NAME.xib with the given File's Owner (id -2).</summary>
		internal static void Load (string name, NSObject owner)
		{
			var doc = XDocument.Load (Path.Combine (NSBundle.MainBundle.ResourcePath, name + ".xib"));
			var ids = new Dictionary<string, NSObject> { { "-2", owner } };
			var made = new List<NSObject> ();
			var connections = new List<Tuple<NSObject, XElement>> ();
			Build (doc.Root.Element ("objects"), null, null, ids, made, connections);
			foreach (var c in connections) {
				var target = ids[(string)c.Item2.Attribute ("destination") ?? (string)c.Item2.Attribute ("target")];
				if (c.Item2.Name == "outlet")
					SetOutlet (c.Item1, (string)c.Item2.Attribute ("property"), target);
				else if (c.Item1 is NSControl control) {
					control.Target = target;
					control.ActionSelector = (string)c.Item2.Attribute ("selector");
				}
			}
			foreach (var o in made)
				o.AwakeFromNib ();
			owner.AwakeFromNib ();
		}

		static void Build (XElement parent, NSView parentView, NSWindow window, Dictionary<string, NSObject> ids,
			List<NSObject> made, List<Tuple<NSObject, XElement>> connections)
		{
			foreach (var e in parent.Elements ().Where (x => x.Name != "connections")) {
				var id = (string)e.Attribute ("id");
				NSObject obj = null;
				Type kind;
				if (id == "-2")
					obj = ids[id];
				else if (Kinds.TryGetValue (e.Name.LocalName, out kind) && !id.StartsWith ("-")) {
					var custom = (string)e.Attribute ("customClass");
					obj = Create (custom == null ? kind : Registered (custom), new NSCoder (e));
					ids[id] = obj;
					made.Add (obj);
					window = obj as NSWindow ?? window;
					var view = obj as NSView;
					if (view != null) {
						view.HostWindow = window;
						window?.Views.Add (view);
						var scroll = parentView as NSScrollView;
						if (scroll != null && scroll.DocumentView == null)
							scroll.DocumentView = view;
					}
					if (obj is NSTableColumn column)
						(parentView as NSTableView)?.AddColumn (column);
				}
				if (obj != null)
					foreach (var c in e.Elements ("connections").Elements ())
						connections.Add (Tuple.Create (obj, c));
				Build (e, obj as NSView ?? parentView, window, ids, made, connections);
			}
		}

		/// <summary>Through the initWithCoder: constructor where the class has one, else the plain one.</summary>
		static NSObject Create (Type type, NSCoder coder)
		{
			var withCoder = type.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof (NSCoder) }, null);
			return withCoder != null ? (NSObject)withCoder.Invoke (new object[] { coder }) : (NSObject)Activator.CreateInstance (type, true);
		}

		static Type Registered (string name)
		{
			if (_registered == null || !_registered.ContainsKey (name))
				_registered = AppDomain.CurrentDomain.GetAssemblies ().Where (a => !a.IsDynamic).SelectMany (Types)
					.SelectMany (t => t.GetCustomAttributes<RegisterAttribute> (false).Select (r => Tuple.Create (r.Name, t)))
					.GroupBy (x => x.Item1).ToDictionary (g => g.Key, g => g.First ().Item2);
			Type type;
			if (!_registered.TryGetValue (name, out type))
				throw new InvalidOperationException ("Unknown class in nib: " + name);
			return type;
		}

		static IEnumerable<Type> Types (Assembly a)
		{
			try {
				return a.GetTypes ();
			} catch (ReflectionTypeLoadException e) {
				return e.Types.Where (t => t != null);
			}
		}

		/// <summary>Sets the settable property of that name (any access) on the object or a base class.</summary>
		static void SetOutlet (NSObject source, string name, NSObject value)
		{
			for (var t = source.GetType (); t != null; t = t.BaseType) {
				var p = t.GetProperty (name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
				if (p != null && p.CanWrite && p.PropertyType.IsInstanceOfType (value)) {
					p.SetValue (source, value);
					var view = value as NSView;
					if (view != null && view.OutletName == null)
						view.OutletName = p.Name;
					return;
				}
			}
			throw new InvalidOperationException (source.GetType ().Name + " has no outlet " + name);
		}
	}
}
