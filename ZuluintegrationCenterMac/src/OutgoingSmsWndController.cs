/*
 * Dialog for sending an SMS. The sender combo box lists the SMS identifiers known to the PBX
 * communicator, and the recipient and message fields start from the constructor's values. Sending
 * needs a chosen sender and a recipient that matches the shared phone pattern. The message then
 * goes out through the PBX communicator and is recorded as outgoing in the app's SMS storage with
 * the current time. Any failed check shows an alert and leaves the dialog open.
 */
using System;
using System.Text.RegularExpressions;
using AppKit;
using Common;
using Configuration;
using Foundation;
using log4net;
using PBXCommunicator;

namespace ZuluintegrationCenterMac
{
    [Register("OutgoingSmsWndController")]
    public class OutgoingSmsWndController : AppKit.NSWindowController
    {
        /// <summary>
        /// Only the three-argument constructor sets this field; OnSend uses it to reach the SMS
        /// storage.
        /// </summary>
        private readonly AppDelegate _AppDelegate;

        private string _PhoneFound = string.Empty;

        private string _Text = string.Empty;

        #region Constructors

        // Called when created from unmanaged code
        public OutgoingSmsWndController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public OutgoingSmsWndController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// phoneFound fills the recipient field and text fills the message field when the window
        /// loads; text defaults to empty.
        /// </summary>
        public OutgoingSmsWndController(AppDelegate appDelegate, string phoneFound, string text = "")
            : base("OutgoingSmsWnd")
        {
            Initialize();
            _PhoneFound = phoneFound;
            _Text = text;
            _AppDelegate = appDelegate;
        }

        #endregion

        #region Methods

        // Shared initialization code
        private void Initialize()
        {
        }

        public override void AwakeFromNib()
        {
            // The identifiers are appended in their stored order, and entry 0 is then selected so
            // that a sender is preset. With no identifiers nothing is selected here, and OnSend
            // shows the no-sender alert.
            var pbxCommunicator = PBXCommunicator.PBXCommunicator.Get();
            if (pbxCommunicator.SmsIds != null && pbxCommunicator.SmsIds.Count > 0)
            {
                foreach (var smsId in pbxCommunicator.SmsIds)
                {
                    MyPhone.Add(new NSString(smsId));
                }
                MyPhone.SelectItem(0);
            }

            RecipientPhone.StringValue = _PhoneFound;
            Message.StringValue = _Text;
        }

        #endregion

        #region Properties

        public new OutgoingSmsWnd Window
        {
            get { return (OutgoingSmsWnd)base.Window; }
        }

        #endregion

        #region Actions

        private void CloseDialog(NSObject sender)
        {
            Window.OrderOut(sender);
            Window.Close();
            NSApplication.SharedApplication.StopModal();
        }

        [Action("OnSend:")]
        private void OnSend(NSObject sender)
        {
            // Spaces around the number are trimmed before the check, so " 123 " is tested as
            // "123".
            string phone = RecipientPhone.StringValue.Trim();
            // SelectedValue is null when no sender is selected, as with an empty sender list.
            if (MyPhone.SelectedValue == null)
            {
                // The alert runs modally; returning afterwards keeps the dialog and what was typed
                // into it.
                var alert = new NSAlert { MessageText = "No sender phone number selected" };
                alert.RunModal();
                return;
            }
            string myPhone = MyPhone.SelectedValue.ToString();
  
            // Only numbers matching the shared phone pattern are sent; any other input shows an
            // alert and the dialog stays open for a correction.
            if (Regex.IsMatch(phone, Const.PhoneCheckRegex))
            {
                var pbxCommunicator = PBXCommunicator.PBXCommunicator.Get();
                // The same trimmed recipient and message text go both to the PBX and into storage,
                // so the stored record matches what was sent.
                pbxCommunicator.OutgoingSms(myPhone, phone, Message.StringValue);
                _AppDelegate.TheStorageFolderSMS.AddOutgoing(
                    new OutSmsData { Message = Message.StringValue, MyPhoneNumber = myPhone, RecipientPhoneNumber = phone },
                    DateTime.Now);
                Close();
            }
            else
            {
                var alert = new NSAlert { MessageText = "The phone number has an invalid format" };
                alert.RunModal();
                return;
            }
            CloseDialog(sender);
        }

        [Action("OnClose:")]
        private void OnClose(NSObject sender)
        {
            CloseDialog(sender);
        }

        #endregion

        #region Outlets

        [Outlet]
        private NSTextField Message { get; set; }

        [Outlet]
        private NSComboBox MyPhone { get; set; }

        [Outlet]
        private NSTextField RecipientPhone { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (MyPhone != null)
            {
                MyPhone.Dispose();
                MyPhone = null;
            }
            if (RecipientPhone != null)
            {
                RecipientPhone.Dispose();
                RecipientPhone = null;
            }
            if (Message != null)
            {
                Message.Dispose();
                Message = null;
            }
        }

        #endregion
    }
}
