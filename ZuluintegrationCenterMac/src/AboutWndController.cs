/*
 * Controller for the about dialog, built on the AboutWnd interface file. Once its outlets are
 * connected, it fills the text view from the license RTF in the app bundle's resources. On the
 * close action it hides and closes the window and ends the shared application's current modal
 * session.
 */
using System;
using System.IO;
using AppKit;
using Foundation;

namespace ZuluintegrationCenterMac
{
    [Register("AboutWndController")]
    public class AboutWndController : NSWindowController
    {
        // Called when created from unmanaged code
        public AboutWndController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AboutWndController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public AboutWndController()
            : base("AboutWnd")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // This runs after base.AwakeFromNib so that the TextView outlet is connected. The file
            // path is built from the main bundle's resource folder.
            TextView.FromRtfdFile(Path.Combine(Foundation.NSBundle.MainBundle.ResourcePath, "LICENSE.rtf"));
        }

        // Strongly typed window accessor
        public new AboutWnd Window
        {
            get { return (AboutWnd)base.Window; }
        }

        [Action("OnClose:")]
        private void OnClose(NSObject sender)
        {
            CloseDialog(sender);
        }

        private void CloseDialog(NSObject sender)
        {
            Window.OrderOut(sender);
            Window.Close();
            // StopModal ends the current modal session on the shared application, so a modal run
            // loop started for this window returns.
            NSApplication.SharedApplication.StopModal();
        }

        [Outlet]
        private NSTextView TextView { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (TextView != null)
            {
                TextView.Dispose();
                TextView = null;
            }
        }
    }
}
