/*
 * A window class tied to the interface file through its registered name. It has one scroll-view
 * outlet, and ReleaseDesignerOutlets disposes that outlet and clears the reference.
 */
using System;
using AppKit;
using Foundation;

namespace ZuluintegrationCenterMac
{
    [Register("AboutWnd")]
    public class AboutWnd : NSWindow
    {
        public AboutWnd(IntPtr handle)
            : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public AboutWnd(NSCoder coder)
            : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        [Outlet]
        private NSScrollView vwText { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (vwText != null)
            {
                vwText.Dispose();
                vwText = null;
            }
        }
    }
}
