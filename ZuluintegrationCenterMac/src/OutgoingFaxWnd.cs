using System;

using Foundation;

namespace ZuluintegrationCenterMac
{
	/// <summary>
	/// Window class that backs the fax nib; it has no outlets or logic.
	/// </summary>
	[Register ("OutgoingFaxWnd")]
	public class OutgoingFaxWnd : AppKit.NSWindow
	{
		// Called when created from unmanaged code
		public OutgoingFaxWnd (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public OutgoingFaxWnd (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

        // Shared initialization code
        void Initialize () {}

		void ReleaseDesignerOutlets () {}
	}
}
