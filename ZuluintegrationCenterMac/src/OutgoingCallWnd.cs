using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace ZuluintegrationCenterMac
{
	[Register ("OutgoingCallWnd")]
	public class OutgoingCallWnd : NSWindow
	{
		public OutgoingCallWnd (IntPtr handle) : base (handle)
		{
			// Note: this .ctor should not contain any initialization logic.
			Initialize ();
		}
		[Export ("initWithCoder:")]
		public OutgoingCallWnd(NSCoder coder) : base(coder)
		{
			// Note: this .ctor should not contain any initialization logic.
			Initialize (); 
		}

		/// <summary>
		/// Empty hook shared by both native constructors.
		/// </summary>
		void Initialize ()
		{

		}
		private void ReleaseDesignerOutlets ()
		{
		}
	}
}
