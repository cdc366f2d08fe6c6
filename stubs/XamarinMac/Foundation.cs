// Stands in for macOS Foundation (Xamarin.Mac): objects, strings, dates, the main bundle,
// the nib coder, the main-thread calls and timers of the app's main loop.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using AppKit;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector) { Selector = selector; }
		public string Selector { get; }
	}

	[AttributeUsage (AttributeTargets.Property)]
	public class OutletAttribute : Attribute
	{
	}

	[AttributeUsage (AttributeTargets.Method)]
	public class ActionAttribute : Attribute
	{
		public ActionAttribute (string selector) { Selector = selector; }
		public string Selector { get; }
	}

	public class NSObject : IDisposable
	{
		public NSObject () { }

		public virtual void AwakeFromNib () { }

		public void Dispose () { }

		/// <summary>Runs the work on the main loop and waits; inline on the loop's thread or when no loop runs.</summary>
		public void InvokeOnMainThread (Action action)
		{
			var loop = NSApplication.LoopThread;
			if (loop == null || loop == Thread.CurrentThread) {
				action ();
				return;
			}
			using (var done = new ManualResetEventSlim ()) {
				NSApplication.Queue.Add (() => { try { action (); } finally { done.Set (); } });
				done.Wait ();
			}
		}

		/// <summary>Queues the work on the main loop.</summary>
		public void BeginInvokeOnMainThread (Action action)
		{
			NSApplication.Queue.Add (action);
		}

		/// <summary>The method that answers a selector through its [Action] or [Export] name.</summary>
		internal static MethodInfo FindSelector (object target, string selector)
		{
			for (var t = target?.GetType (); t != null; t = t.BaseType) {
				var m = t.GetMethods (BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault (x => x.GetCustomAttributes<ActionAttribute> ().Any (a => a.Selector == selector)
						|| x.GetCustomAttributes<ExportAttribute> ().Any (a => a.Selector == selector));
				if (m != null)
					return m;
			}
			return null;
		}
	}

	public class NSString : NSObject
	{
		readonly string _value;
		public NSString (string value) { _value = value ?? string.Empty; }
		public override string ToString () { return _value; }
	}

	public class NSUrl : NSObject
	{
		readonly string _url;
		public NSUrl (string urlString, string relativeToUrl)
		{
			_url = string.IsNullOrEmpty (relativeToUrl) ? urlString : new Uri (new Uri (relativeToUrl), urlString).AbsoluteUri;
		}
		public override string ToString () { return _url; }
	}

	public class NSDate : NSObject
	{
		public DateTime Value { get; private set; }
		public static explicit operator NSDate (DateTime dt) { return new NSDate { Value = dt }; }
	}

	public class NSNotification : NSObject
	{
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle ();

		/// <summary>Loads Resources/NAME.xib with the given File's Owner.</summary>
		public static bool LoadNib (string nibName, NSObject owner)
		{
			Nib.Load (nibName, owner);
			return true;
		}

		/// <summary>The Resources folder beside the program (an app bundle's Contents/Resources).</summary>
		public string ResourcePath {
			get { return System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "Resources"); }
		}
	}

	/// <summary>Hands an object the attributes of its element in the .xib it is loaded from.</summary>
	public class NSCoder : NSObject
	{
		internal XElement Element { get; }
		internal NSCoder (XElement element) { Element = element; }

		/// <summary>An attribute of the element, or of its cell (title, state, type).</summary>
		internal string Decode (string name)
		{
			return (string)Element.Attribute (name)
				?? Element.Elements ().Where (e => (string)e.Attribute ("key") == "cell" || (string)e.Attribute ("key") == "headerCell")
					.Select (e => (string)e.Attribute (name)).FirstOrDefault (v => v != null);
		}
	}

	public enum NSRunLoopMode { Default, Common }

	/// <summary>The main loop: a timer added for its common modes fires while a modal window runs too.</summary>
	public class NSRunLoop : NSObject
	{
		public static NSRunLoop Current { get; } = new NSRunLoop ();

		public void AddTimer (NSTimer timer, NSRunLoopMode forMode)
		{
			timer.InModal |= forMode == NSRunLoopMode.Common;
		}
	}

	public class NSTimer : NSObject
	{
		Timer _timer;
		internal bool InModal;

		/// <summary>Fires on the main loop; as in Cocoa's default mode, not while a modal window runs, unless added for the common modes.</summary>
		public static NSTimer CreateRepeatingScheduledTimer (TimeSpan interval, Action<NSTimer> block)
		{
			var t = new NSTimer ();
			int pending = 0;
			t._timer = new Timer (_ => {
				if (Interlocked.Exchange (ref pending, 1) == 0)
					NSApplication.Queue.Add (() => {
						pending = 0;
						if (t._timer != null && (t.InModal || !NSApplication.SharedApplication.InModal))
							block (t);
					});
			}, null, interval, interval);
			return t;
		}

		public void Invalidate ()
		{
			_timer?.Dispose ();
			_timer = null;
		}
	}
}
