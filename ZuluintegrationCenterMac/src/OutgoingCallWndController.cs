using System;
using System.Linq;
using System.Text.RegularExpressions;
using CoreGraphics;
using Foundation;
using AppKit;
using PBXCommunicator;

namespace ZuluintegrationCenterMac
{
	public static class Const {
		/// <summary>
		/// The regex is not anchored, so any input containing a matching run of digits passes,
		/// including input with extra text.
		/// </summary>
		public static string PhoneCheckRegex = @"((\+?\d{1,2}[\s.-]?)?\(?\d{3}\)?[\s.-]?(\d{3})?[\s.-]?\d{1,4})";
	}

	[Register ("OutgoingCallWndController")]
	public class OutgoingCallWndController : NSWindowController
	{
		/*!
		* \brief Phone number which is got from Outlook
		*/
		private string _PhoneFound = string.Empty;
		public OutgoingCallWndController (IntPtr handle) : base (handle)
		{
			// Note: this .ctor should not contain any initialization logic.
			Initialize ();
		}
		[Export ("initWithCoder:")]
		public OutgoingCallWndController(NSCoder coder) : base(coder)
		{
			Initialize (); 
		}
		/*!
		* \brief Constructor
		*/
		public OutgoingCallWndController (string phoneFound) : base ("OutgoingCallWnd")
		{
			_PhoneFound = phoneFound;
			Initialize ();
		}
		void Initialize()
		{
		}
		/*!
		* \brief Event after startup
		*/
		public override void AwakeFromNib ()
		{
			// The outlet is only connected once the nib has loaded, so the prefilled number is set
			// here and not in the constructor.
			PhoneNumber.StringValue = _PhoneFound;
		}
		/*!
		* \brief Get a link to the a dialog
		*/
		public new OutgoingCallWnd Window {
			get {
				return (OutgoingCallWnd)base.Window;
			}
		}
		/*!
		* \brief Close a dialog
		*/
		void CloseDialog(NSObject sender){
			Window.OrderOut(sender);
			Window.Close();
			// StopModal ends the RunModalForWindow session started by the caller; without it, the
			// caller stays blocked.
			NSApplication.SharedApplication.StopModal();
		}
		/*!
		* \brief Btn call handler
		*/
		[Action ("OnCall:")]
		void OnCall(NSObject sender){
			// Check phone-number
			string num = PhoneNumber.StringValue.Trim();
			if (Regex.IsMatch(num, Const.PhoneCheckRegex)) {
				PBXCommunicator.PBXCommunicator communicator = PBXCommunicator.PBXCommunicator.Get ();
				communicator.OutgoingCall (num);
				Close ();
			} else {
				var alert = new NSAlert () {
					MessageText = "The phone number has an invalid format",
				};
				alert.RunModal ();
				return;
			}
			CloseDialog(sender);
		}
		/*!
		* \brief Btn close handler
		*/
		[Action ("OnClose:")]
		void OnClose(NSObject sender){
			
			CloseDialog(sender);
		}
		#region outlets
		[Outlet]
		AppKit.NSTextField PhoneNumber { get; set; }
		#endregion
		
		private void ReleaseDesignerOutlets ()
		{
			if (PhoneNumber != null) {
				PhoneNumber.Dispose ();
				PhoneNumber = null;
			}
		}
	}
}
