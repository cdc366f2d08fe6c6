using System;
using AppKit;
using Configuration;
using Foundation;

namespace ZuluintegrationCenterMac
{
    /// <summary>
    /// Window class that backs the configuration nib; it holds no logic of its own.
    /// </summary>
    [Register("ConfigWnd")]
    public class ConfigWnd : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public ConfigWnd(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ConfigWnd(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// There are no outlets on this window, so there is nothing to release.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
        }
    }
}
