using System;

using Foundation;
using AppKit;

namespace ZuluintegrationCenterMac
{
	/// <summary>
	/// Window class that backs the history nib; the controller supplies all of its content.
	/// </summary>
	[Register ("HistoryWnd")]
	public class HistoryWnd : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public HistoryWnd (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public HistoryWnd (NSCoder coder) : base (coder)
		{
		}

		#endregion

		#region Methods

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		#endregion
    }
}
