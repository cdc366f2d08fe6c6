using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace ZuluintegrationCenterMac
{
	[Register ("OutgoingSmsWnd")]
	public class OutgoingSmsWnd : NSWindow
	{
		public OutgoingSmsWnd (IntPtr handle) : base (handle)
		{
			// Note: this .ctor should not contain any initialization logic.
			Initialize ();
		}
		[Export ("initWithCoder:")]
		public OutgoingSmsWnd(NSCoder coder) : base(coder)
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
