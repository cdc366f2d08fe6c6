using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using CoreGraphics;
using PBXCommunicator;
using Common;
using Configuration;

namespace ZuluintegrationCenterMac
{
	[Register ("AppController")]
	public class AppController : NSObjectController
	{
		/*!
		* \brief Unit which server in the notification area
		*/
		NSStatusItem _statusItem;
		/*!
		* \brief Name of the notification area unit
		*/
		String _currentStatusIconName;
		/*!
		* \brief Tooltip of the notification area unit
		*/
		String _currentStatusIconText;
		/*!
		* \brief Link on item in main menu
		*/
		NSMenuItem _itemPresenseState;
		/*!
		* \brief Link on item in main menu
		*/
		NSMenuItem _itemQuit;
		/*!
		* \brief Link on item in main menu
		*/
		NSMenuItem _itemConfiguration;
		/*!
		* \brief Link on item in main menu
		*/
		NSMenuItem _itemAbout;
		/*!
		* \brief Last state changed
		*/
		string _lastState;
		/*!
		* \brief App delegate
		*/
		private AppDelegate _appDelegate;
		/*!
		* \brief Map of matching states and icons
		*/
		private Dictionary<string, string> _IconStateMap;
		/*!
		* \brief Outlet menu to be attached to the statua item
		*/
		[Outlet]
		private AppKit.NSMenu statusMenu { get; set; }

		/*!
		* \brief Constructor
		*/
		public AppController ()
		{
			_currentStatusIconName = string.Empty;
			_currentStatusIconText = string.Empty;
			_lastState = string.Empty;
			// Icon <--> State map
			_IconStateMap = new Dictionary<string, string>();
			// Keys are lowercase because SetIconByState lowercases the state before lookup; a
			// state missing from this map leaves the icon unchanged.
			_IconStateMap.Add("available", "TrayGreen.png");
			_IconStateMap.Add("chat", "TrayGreen.png");
			_IconStateMap.Add("away", "TrayYellow.png");
			_IconStateMap.Add("xa", "TrayYellow.png");
			_IconStateMap.Add("dnd", "TrayRed.png");
			_IconStateMap.Add("unavailable", "TrayRed.png");
		}

		#region Property

		/*!
		* \brief Get/set current status icon
		*/
		public string StatusIcon{
			get {
				return _currentStatusIconName;
			}
			set {
				// The image and tooltip are set only when they change, since the 500 ms timer sets
				// them on every tick.
				if(_currentStatusIconName != value){
					_statusItem.Image = NSImage.ImageNamed(value);
					_currentStatusIconName = value;
				}
			}
		}
		/*!
		* \brief Get/set current tooltip
		*/
		public string StatusIconText{
			get {
				return _currentStatusIconText;
			}
			set {
				if(_currentStatusIconText != value){
					_statusItem.ToolTip = value;
					_currentStatusIconText = value;
				}
			}
		}

		#endregion
		/*!
		* \brief Awake event
		*/
		public override void AwakeFromNib ()
		{
			// Create status item
			_statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(30);
			_statusItem.Menu = statusMenu;
			_statusItem.HighlightMode = true;

			// Configure main windows menu
			CustomizeStatusMenu (statusMenu);

			// Set image
			StatusIcon = "TrayDisconnected.png";

			// Setup App Controller
			_appDelegate = (AppDelegate)NSApplication.SharedApplication.Delegate;
			// This is where the delegate gets its Controller; OnAppTimer depends on it being set.
			_appDelegate.Controller = this;
		}
		/*!
		* \brief Outgoing call action
		*/
		public void OutgoingCall(String number, NSObject sender){

			OutgoingCallWndController outgoingCallWndController = 
				new OutgoingCallWndController (string.IsNullOrEmpty(number) ? CheckPhoneFromOutlook() : number);
			NSApplication.SharedApplication.RunModalForWindow(outgoingCallWndController.Window);
		}
		/*!
		* \brief Outgoing sms action
		*/
		public void OutgoingSms(String number, String text, NSObject sender){
			OutgoingSmsWndController outgoingSmsWndController = 
				new OutgoingSmsWndController (_appDelegate, string.IsNullOrEmpty(number) ? CheckPhoneFromOutlook() : number, text);
			NSApplication.SharedApplication.RunModalForWindow(outgoingSmsWndController.Window);
		}
		/*!
		* \brief Outgoing fax action
		*/
		public void OutgoingFax(string number, string recipientName, NSObject sender){
			OutFaxData data = new OutFaxData ();

			if (string.IsNullOrEmpty (number)) {
				data.RecipientPhoneNumber = CheckPhoneFromOutlook();
			} else {
				data.RecipientPhoneNumber = number;
			}
			data.RecipientName = recipientName;

			OutgoingFaxWndController outgoingFaxWndController = 
				new OutgoingFaxWndController (_appDelegate, data);
			NSApplication.SharedApplication.RunModalForWindow(outgoingFaxWndController.Window);
		}

		/*!
		* \brief Set icon by name
		*/
		public void SetIcon(string name){
			StatusIcon = name;
		}
		/*!
		* \brief Set icon text
		*/
		public void SetIconText(string text){
			StatusIconText = text;
		}
		/*!
		* \brief Set icon by state
		*/
		public void SetIconByState(string state){
			String key = state.ToLower();
			if (_IconStateMap.ContainsKey (key)) {
				SetIcon (_IconStateMap [key]);
			}
		}
		/*!
		* \brief Validate menu item
		*/
		[Export("validateMenuItem:")]
		public bool validateMenuItem(NSMenuItem menuItem){
			// Set disable of menu items if PBX is not connected
			if (menuItem != _itemQuit && menuItem != _itemConfiguration && menuItem != _itemAbout) {
				PBXCommunicator.PBXCommunicator pbxCommunicator = PBXCommunicator.PBXCommunicator.Get ();
				return pbxCommunicator.Status == PBXCommunicatorStatus.LoggedIn;
			} else {
				return true;
			}
		}
		/*!
		* \brief Update state from PBX
		*/
		public void UpdateState(string stateText, IEnumerable<string> states){
			// The state comparison ignores case, and the submenu is rebuilt only when the state
			// changes, not on every timer tick.
			if (string.Compare (stateText, _lastState, true) != 0) {
				// State was changed, update menu
				UpdateStateMenu(stateText, states);
				_lastState = stateText;
			}
		}
		/*!
		* \brief Customize the status area menu
		*/
		void CustomizeStatusMenu(NSMenu sMenu){

			PBXCommunicator.PBXCommunicator communicator = PBXCommunicator.PBXCommunicator.Get ();

			// Call
			NSMenuItem itemOutgoingCall = new NSMenuItem("Outgoing call");
			itemOutgoingCall.Activated += (sender, e) => {
				// The status is checked again on click, because the menu could have been opened
				// while still connected.
				if(communicator.Status == PBXCommunicatorStatus.LoggedIn){
					OutgoingCall(string.Empty, itemOutgoingCall);
				}
			};
			sMenu.AddItem(itemOutgoingCall);

			// Sms
			NSMenuItem itemOutgoingSms = new NSMenuItem("Outgoing SMS");
			itemOutgoingSms.Activated += (sender, e) => {
				if(communicator.Status == PBXCommunicatorStatus.LoggedIn){
					OutgoingSms(string.Empty, string.Empty, itemOutgoingSms);
				}
			};
			sMenu.AddItem(itemOutgoingSms);

			// Fax
			NSMenuItem itemOutgoingFax = new NSMenuItem("Outgoing fax");
			itemOutgoingFax.Activated += (sender, e) => {
				if(communicator.Status == PBXCommunicatorStatus.LoggedIn){
					OutgoingFax(string.Empty, string.Empty,  itemOutgoingFax);
				}
			};
			sMenu.AddItem(itemOutgoingFax);

			sMenu.AddItem(NSMenuItem.SeparatorItem);

			// Presense State
			_itemPresenseState = new NSMenuItem("Presence State");
			sMenu.AddItem(_itemPresenseState);

			sMenu.AddItem(NSMenuItem.SeparatorItem);

			// SMS history
			NSMenuItem itemSMSHistory = new NSMenuItem("SMS History");
			itemSMSHistory.Activated += (sender, e) => {
				HistoryWndController wndController = new HistoryWndController(
					new ZuluStorage.HistoryFormContextSMS("SMS History", _appDelegate.TheStorageFolderSMS), 
					null 
				);
				NSApplication.SharedApplication.RunModalForWindow(wndController.Window);
			};
			sMenu.AddItem(itemSMSHistory);
			// Fax history
			NSMenuItem itemFaxHistory = new NSMenuItem("Fax History");
			itemFaxHistory.Activated += (sender, e) => {
				HistoryWndController wndController = new HistoryWndController(
					new ZuluStorage.HistoryFormContextFax("Fax History", _appDelegate.TheStorageFolderFaxes), 
					(item, title) => {
						// "Folder" is the action title the history window passes in; only fax
						// items have a folder to open.
						if (title == "Folder") {
							// Open folder
							ZuluStorage.StorageItem<ZuluStorage.StorageFaxData> faxItem = item as ZuluStorage.StorageItem<ZuluStorage.StorageFaxData>;
							if(faxItem != null){
								NSWorkspace.SharedWorkspace.OpenFile(faxItem.Data.FileFolder);
							}
						}
				});
				NSApplication.SharedApplication.RunModalForWindow(wndController.Window);
			};
			sMenu.AddItem(itemFaxHistory);

			sMenu.AddItem(NSMenuItem.SeparatorItem);

			// Configure
			_itemConfiguration = new NSMenuItem("Configuration");
			_itemConfiguration.Activated += (sender, e) => {
				ConfigWndController configWndController = new ConfigWndController (_appDelegate);
				NSApplication.SharedApplication.RunModalForWindow (configWndController.Window);
			};
			sMenu.AddItem(_itemConfiguration);

			sMenu.AddItem(NSMenuItem.SeparatorItem);

			// About
			_itemAbout = new NSMenuItem("About");
			_itemAbout.Activated += (sender, e) => {
				AboutWndController aboutWndController = new AboutWndController();
				NSApplication.SharedApplication.RunModalForWindow (aboutWndController.Window);
			};
			sMenu.AddItem(_itemAbout);
			// Quit
			_itemQuit = new NSMenuItem("Quit");
			_itemQuit.Activated += (sender, e) => {
				// Quit ends the process directly, with no shutdown of the communicator or servers.
				System.Environment.Exit (0);
			};
			sMenu.AddItem(_itemQuit);

		} 
		/*!
		* \brief Update state menu
		*/
		void UpdateStateMenu(string state, IEnumerable<string> states){
			PBXCommunicator.PBXCommunicator communicator = PBXCommunicator.PBXCommunicator.Get ();
			_itemPresenseState.Title = "Presence State: " + state;
			// A new submenu replaces the old one, so states that are no longer offered disappear.
			_itemPresenseState.Submenu = new NSMenu ();
			foreach (string st in states) {
				NSMenuItem itemState = new NSMenuItem (st);
				if (string.Compare (state, st, true) == 0) {
					itemState.State = NSCellStateValue.On;
				}
				itemState.Activated += (sender, e) => {
					if (communicator.Status == PBXCommunicatorStatus.LoggedIn) {
						// st is the loop variable; C# foreach makes a fresh variable on each pass,
						// so each item sets its own state.
						communicator.SetPresenceState (st);
					}
				};
				_itemPresenseState.Submenu.AddItem (itemState);            
			}
		}
		/*!
		* \brief Check phone number from Outlook activate contact
		*/
		private string CheckPhoneFromOutlook(){
			string phone = string.Empty;
			string data = OutlookHelper.GetSelectedInOutlook ();
			if (!string.IsNullOrEmpty (data)) {
				var resultItems = PhoneFinder.FindPhones (data);
				if (resultItems.Count > 0) {
					// Only the first phone number found in the selected Outlook data is used.
					phone = resultItems [0].PhoneNumber;
				}
			}
			return phone;
		}

		private void ReleaseDesignerOutlets ()
		{
			if (statusMenu != null) {
				statusMenu.Dispose ();
				statusMenu = null;
			}
		}
	}
}
