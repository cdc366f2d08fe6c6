/*
 * Edits the settings from General.Get() in a modal dialog. AwakeFromNib copies the PBX address,
 * ports, credentials and two flags into the controls. OnSave copies them back, adds or removes the
 * login item to match the auto-run flag, writes the config, closes the dialog and shows a notice.
 * OnCancel closes the dialog without writing. Closing hides and closes the window and ends the
 * modal session.
 */
using System;
using AppKit;
using Configuration;
using Foundation;

namespace ZuluintegrationCenterMac
{
    [Register("ConfigWndController")]
    public class ConfigWndController : NSWindowController
    {
        /// <summary>
        /// Only the AppDelegate constructor sets this field; OnSave calls DisplayInfo on it once
        /// the dialog has closed.
        /// </summary>
        private readonly AppDelegate _appDelegate;

        #region Constructors

        // Called when created from unmanaged code
        public ConfigWndController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ConfigWndController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public ConfigWndController(AppDelegate appDelegate)
            : base("ConfigWnd")
        {
            _appDelegate = appDelegate;
            Initialize();
        }

        #endregion

        // Shared initialization code
        void Initialize()
        {
        }

        // Strongly typed window accessor
        public new ConfigWnd Window
        {
            get { return (ConfigWnd)base.Window; }
        }

        private void CloseDialog(NSObject sender)
        {
            Window.OrderOut(sender);
            Window.Close();
            NSApplication.SharedApplication.StopModal();
        }

        [Action("OnSave:")]
        private void OnSave(NSObject sender)
        {
            var config = General.Get();
            config.PBXSocketAddr = txPBXAddress.StringValue;
            // IntValue reads the field's text as an integer, so the port settings store numbers,
            // not text.
            config.PBXSocketPort = txPBXPort.IntValue;
            config.IntegrationSocketPort = txIntergrationSocketPort.IntValue;
            config.PBXUserName = txPBXUserName.StringValue;
            config.PBXPassword = txPBXPassword.StringValue;
            // Checkbox states are stored as integers: 1 for checked, 0 otherwise.
            config.AutoPopup = (cbAutoPopup.State == NSCellStateValue.On) ? 1 : 0;
            config.AutoRun = (cbAutoRun.State == NSCellStateValue.On) ? 1 : 0;
            // The login item is added or removed on every save from the new flag, even when the
            // flag did not change.
            if (config.AutoRun > 0)
            {
                AutoRunMac.On();
            }
            else
            {
                AutoRunMac.Off();
            }
            config.Write();
            CloseDialog(sender);
            _appDelegate.DisplayInfo("Zulu config", "Config changes will apply after the application restart");
        }

        [Action("OnCancel:")]
        private void OnCancel(NSObject sender)
        {
            CloseDialog(sender);
        }


        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // This runs after base.AwakeFromNib, once the outlets are connected. The controls show
            // the values General.Get() returns at the moment the window loads.
            var config = General.Get();
            txPBXAddress.StringValue = config.PBXSocketAddr;
            txPBXPort.IntValue = config.PBXSocketPort;
            txIntergrationSocketPort.IntValue = config.IntegrationSocketPort;
            txPBXUserName.StringValue = config.PBXUserName;
            txPBXPassword.StringValue = config.PBXPassword;
            // Any positive flag shows as checked and zero or below as unchecked. For example, a
            // stored 5 shows as checked and is saved back as 1.
            cbAutoPopup.State = (config.AutoPopup > 0) ? NSCellStateValue.On : NSCellStateValue.Off;
            cbAutoRun.State = (config.AutoRun > 0) ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        [Outlet]
        private NSButton cbAutoPopup { get; set; }

        [Outlet]
        private NSButton cbAutoRun { get; set; }

        [Outlet]
        private NSTextField txIntergrationSocketPort { get; set; }

        [Outlet]
        private NSTextField txPBXAddress { get; set; }

        [Outlet]
        private NSSecureTextField txPBXPassword { get; set; }

        [Outlet]
        private NSTextField txPBXPort { get; set; }

        [Outlet]
        private NSTextField txPBXUserName { get; set; }

        [Outlet]
        private NSTextField txPopupTimeout { get; set; }

        [Outlet]
        private NSTextFieldCell txQueueFolderName { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference; outlets that were never
        /// connected are null and are skipped.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (cbAutoPopup != null)
            {
                cbAutoPopup.Dispose();
                cbAutoPopup = null;
            }
            if (cbAutoRun != null)
            {
                cbAutoRun.Dispose();
                cbAutoRun = null;
            }
            if (txIntergrationSocketPort != null)
            {
                txIntergrationSocketPort.Dispose();
                txIntergrationSocketPort = null;
            }
            if (txPBXAddress != null)
            {
                txPBXAddress.Dispose();
                txPBXAddress = null;
            }
            if (txPBXPassword != null)
            {
                txPBXPassword.Dispose();
                txPBXPassword = null;
            }
            if (txPBXPort != null)
            {
                txPBXPort.Dispose();
                txPBXPort = null;
            }
            if (txPBXUserName != null)
            {
                txPBXUserName.Dispose();
                txPBXUserName = null;
            }
            if (txPopupTimeout != null)
            {
                txPopupTimeout.Dispose();
                txPopupTimeout = null;
            }
            if (txQueueFolderName != null)
            {
                txQueueFolderName.Dispose();
                txQueueFolderName = null;
            }
        }
    }
}
