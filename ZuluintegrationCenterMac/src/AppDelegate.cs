/*
 * Runs the menu-bar app's lifetime from launch. Launch configures logging, reads the
 * configuration, opens the SMS and fax history folders, starts the PBX communicator and a
 * half-second timer, and starts the integration server. On every tick the timer polls the
 * communicator and pushes presence, icon and tooltip into Controller, which AppController assigns
 * when its nib awakes. PBX events and integration commands are moved onto the main thread before
 * they touch windows, notifications or storage.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Schema;
using AppKit;
using Foundation;
using PBXCommunicator;
using System.Diagnostics;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using CoreGraphics;
using Common;
using Configuration;
using IntegrationServer;

namespace ZuluintegrationCenterMac
{
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		/*!
		* \brief Connection to PBX
		*/
		private PBXCommunicator.PBXCommunicator _communicator;

		/*!
		* \brief Timer
		*/
		private NSTimer _timer;

		/*!
		* \brief Integration server
		*/
		private static AppIntServer _AppIntServer = new AppIntServer();
		/*!
		* \brief AppDelegate constructor
		*/
		public AppDelegate ()
		{
		}
		/*!
		* \brief App Controller
		*/
		public AppController Controller {
			get;
			set;
		}
		/*!
		* \brief SMS storage
		*/
		public ZuluStorage.StorageFolderSms TheStorageFolderSMS {
			get;
			set;
		}
		/*!
		* \brief Faxes storage
		*/
		public ZuluStorage.StorageFolderFaxes TheStorageFolderFaxes {
			get;
			set;
		}

		/*!
		* \brief App launched event
		*/
		public override void DidFinishLaunching (NSNotification notification)
		{
			// Logging is configured first so that the start message below and every later log call
			// reach the file and console appenders.
			ConfigureLog ();

			log4net.LogManager.GetLogger (typeof(AppDelegate)).Info ("Starting Zulu");

			// Load config file
			Configuration.General config = Configuration.General.Get();
			// Read runs before any setting is used, because the history limits, PBX credentials
			// and ports below all come from this object.
			config.Read ();

			// Create storage directories
			string storagePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ZuluFiles/Storage";
			// CreateDirectory also creates missing parent folders and does nothing if the folder
			// already exists, so repeated launches are fine.
			System.IO.Directory.CreateDirectory (storagePath);

			// SMS
			TheStorageFolderSMS = new ZuluStorage.StorageFolderSms(
				System.IO.Path.Combine(storagePath, "SMS"),
				config.HistorySMSSize,
				new TimeSpan(config.HistorySMSTime, 0, 0, 0)
			);
			// The retention passed above is HistorySMSTime taken as whole days, so a value of 30
			// gives a TimeSpan of 30 days; the fax folder below uses HistoryFaxTime the same way.
			TheStorageFolderSMS.Read ();

			// Faxes
			TheStorageFolderFaxes = new ZuluStorage.StorageFolderFaxes(
				System.IO.Path.Combine(storagePath, "Faxes"),
				config.HistoryFaxSize,
				new TimeSpan(config.HistoryFaxTime, 0, 0, 0)
			);
			TheStorageFolderFaxes.Read ();

			// Create PBX communicator
			_communicator = PBXCommunicator.PBXCommunicator.Get ();

			// State storage
			ZuluStorage.StateStorage stateStorage = new ZuluStorage.StateStorage (
				System.IO.Path.Combine (storagePath, "State.xml")
			);

			// Handlers are attached before Start, so no event the communicator raises after
			// connecting arrives before its handler exists.
			ConfigurePBXCommunicator (_communicator);
			_communicator.Start (
				string.Format ("wss://{0}:{1}", config.PBXSocketAddr, config.PBXSocketPort), 
				config.PBXUserName, 
				config.PBXPassword,
				stateStorage
			);

			// The timer starts after Start, so each tick polls a communicator that is already
			// running.
			StartTimer ();

			// Open config window if we have not PBX connection creds
			if(string.IsNullOrEmpty(config.PBXUserName)){
				ConfigWndController configWndController = new ConfigWndController (this);
				// RunModalForWindow returns only when the window ends the modal session, so the
				// command handlers and integration server below start only after the user leaves
				// the config window.
				NSApplication.SharedApplication.RunModalForWindow (configWndController.Window);
			}

			// Start communication server
			AssignCommandHandlersForCommunicationServer ();

			// Start integration server
			if (!_AppIntServer.Start (config.IntegrationSocketPort)) {
				// A failed start is only logged; the app keeps running without the integration
				// server.
				_Logger.ErrorFormat ("Cannot start integration server on port {0}", config.IntegrationSocketPort);
			}
		}

		/*!
		* \brief Display user info
		*/
		public void DisplayInfo(string title, string message){
			// An empty title gives "Zulu"; the title "SMS from: 123" gives "Zulu: SMS from: 123".
			DisplayUserNotification (!string.IsNullOrEmpty (title) ? "Zulu: " + title : "Zulu" , message);
		}
		#region private methods
		/*!
		* \brief Logger
		*/
		private log4net.ILog _Logger {
			get {
				return log4net.LogManager.GetLogger (typeof(AppDelegate));
			}
		}
		/*!
		* \brief Start timer
		*/
		private void StartTimer(){
			// The null check keeps StartTimer from creating a second timer if it is called again.
			if (_timer == null) {
				_timer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromMilliseconds(500), (NSTimer time)=>{
					OnAppTimer();
				});
				// The common modes keep it firing while a modal window, such as the config window, runs.
				NSRunLoop.Current.AddTimer(_timer, NSRunLoopMode.Common);
			}
		}
		/*!
		* \brief Stop timer
		*/
		private void StopTimer(){
			if (_timer != null) {
				// Invalidate stops the timer and setting the field to null lets StartTimer create
				// a new one later.
				_timer.Invalidate ();
				_timer = null;
			}
		}

		/*!
		* \brief On app timer
		*/
		private void OnAppTimer(){
			Configuration.General config = Configuration.General.Get();
			PBXCommunicator.PBXCommunicator pbxCommunicator = PBXCommunicator.PBXCommunicator.Get ();
			// OnTimer runs on every tick whatever the status, and the status is read after it, so
			// the icon reflects the state left by this tick.
			pbxCommunicator.OnTimer ();
			if(pbxCommunicator.Status == PBXCommunicatorStatus.LoggedIn){
				// Change icon
				if(pbxCommunicator.CurrentPresenceState != null){
					
					// Update tooltip
					string stateText = pbxCommunicator.CurrentPresenceState.Type;
					// With Brand "Zulu" and state "away" the tooltip is "Zulu: away";
					// SetIconByState then maps "away" to TrayYellow.png, leaves the icon as is for
					// unmapped states, and UpdateState rebuilds the menu only when the text
					// changes ignoring case.
					Controller.SetIconText(config.Brand + ": " + stateText);
					// Change icon
					Controller.SetIconByState(stateText);
					// Change presence menu
					Controller.UpdateState(stateText, pbxCommunicator.PresenceStates.Select(s=>s.Type));

				} else {
					// Logged in but with no presence state yet: plain brand tooltip and the TrayM
					// icon.
					Controller.SetIconText(config.Brand);
					Controller.SetIcon("TrayM.png");
				}
			} else {
				// Not logged in: the disconnected icon. The controller setters skip unchanged
				// values, so repeating this every tick does not reload the image.
				Controller.SetIconText(config.Brand);
				Controller.SetIcon("TrayDisconnected.png");
			}
		}

		/*!
		* \brief Display user notification
		*/
		void DisplayUserNotification(string title, string text){
			
			NSUserNotification notification = null;
			try{
				notification = new NSUserNotification();
				notification.Title = title;
				notification.InformativeText = text;
				// The delivery date is the current moment, so the notification is shown at once.
				notification.DeliveryDate = (NSDate)DateTime.Now;
				notification.SoundName = NSUserNotification.NSUserNotificationDefaultSoundName;
				NSUserNotificationCenter notificationCenter = NSUserNotificationCenter.DefaultUserNotificationCenter;
				// Returning true makes the notification center present the notification even while
				// this app is frontmost.
				notificationCenter.ShouldPresentNotification = ((center, n) => true);
				notificationCenter.ScheduleNotification(notification);
			}
			catch {
				// If building or scheduling the notification throws, the same title and text are
				// shown in a modal alert instead.
				var alert = new NSAlert {
					MessageText = title,
					InformativeText = text
				};
				alert.RunModal();

			}
		}
		/*!
		* \brief Configure PBXCommunicator
		*/
		private void ConfigurePBXCommunicator(PBXCommunicator.PBXCommunicator pbxCommunicator){

			// Configure Pbx Com
			pbxCommunicator.OutgoingCallSuccess += (() => {
				DisplayInfo(string.Empty, string.Format("Outgong call success"));
			});
			pbxCommunicator.OutgoingCallError += ((m) => 
			{ 
			});
			pbxCommunicator.OutgoingSmsSuccess += (() => {
				DisplayInfo(string.Empty, string.Format("Outgong SMS success"));
			});
			pbxCommunicator.OutgoingSmsError += ((m) => 
			{ 
			});
			pbxCommunicator.OutgoingFaxSuccess += (() => {
				DisplayInfo(string.Empty, string.Format("Outgong fax success"));
			});
			pbxCommunicator.OutgoingFaxError += ((m) => 
			{ 
			});

			pbxCommunicator.GetPresenceStatesError += ((m) =>
				{
				});
			pbxCommunicator.SetStateError += ((m) =>
				{
				});
			pbxCommunicator.IncomingCall += ((inCallData) =>
				{
					Configuration.General config = Configuration.General.Get();
					// InvokeOnMainThread runs the notification and the link popup on the main
					// thread, where AppKit work must happen.
					InvokeOnMainThread(() => {
						if(string.IsNullOrEmpty(inCallData.CallerId)){
							DisplayInfo(string.Empty,  string.Format("Phone call from: {0}", inCallData.PhoneNumber));
						}else{
							// When a caller id is known it is added on a second line under the
							// number.
							DisplayInfo(string.Empty,  string.Format("Phone call from: {0}\n{1}", inCallData.PhoneNumber, inCallData.CallerId));
						}

						// The link opens only when the call has a type, a non-empty URL and
						// AutoPopup is above zero.
						if(inCallData.Type != InCallType.None && !string.IsNullOrEmpty(inCallData.Url)  && config.AutoPopup > 0){
							OpenCallLink(inCallData);
						}
					});
				});
			pbxCommunicator.IncomingSms += ((number, message) =>
				{
					InvokeOnMainThread(() => {
						DisplayInfo (string.Format("SMS from: {0}", number), message);
						Common.InSmsData inSmsData = new Common.InSmsData {  PhoneNumber = number, Message = message };
						// The SMS is stored with the local receive time after the notification is
						// shown.
						TheStorageFolderSMS.AddIncoming  ( inSmsData, DateTime.Now );
					});
				});
			pbxCommunicator.IncomingFax += ((inFaxData) =>
				{
					InvokeOnMainThread(() => {
						// Save fax to the storage
						DisplayInfo(string.Empty, string.Format("Fax from: {0}", inFaxData.SenderPhoneNumber));
						// The fax file is written under the Personal folder's
						// ZuluFiles/IncomingFiles before the fax is recorded in history.
						FaxHandler.SaveFax(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ZuluFiles/IncomingFiles/", inFaxData);
						TheStorageFolderFaxes.AddIncoming  ( inFaxData, DateTime.Now );
					});
				});
		}
		/*!
		* \brief Dispatcher call from LAN-command
		*/
		private void DispatcherCallCommand(Action func){
			// BeginInvokeOnMainThread queues the action and returns at once, so the server handler
			// does not wait while the modal send window is open.
			BeginInvokeOnMainThread (() => { 
				func.Invoke();
			});
		}
		/*!
		* \brief Assign command handlers for communication server
		*/
		private void AssignCommandHandlersForCommunicationServer(){
			// Call
			_AppIntServer.CommandHandlers[IntCommandName.OutgoingCall] = ((cmd, session) => {
				// Outgoing commands go through the main-thread dispatcher because each opens a
				// modal AppKit window.
				DispatcherCallCommand(() => { Controller.OutgoingCall(cmd.RecipientPhoneNumber, this); });
			});
			// Sms
			_AppIntServer.CommandHandlers[IntCommandName.OutgoingSms] = ((cmd, session) => {
				DispatcherCallCommand(() => { Controller.OutgoingSms(cmd.RecipientPhoneNumber, cmd.Text, this); });
			});
			// Fax
			_AppIntServer.CommandHandlers[IntCommandName.OutgoingFax] = ((cmd, session) => {
				DispatcherCallCommand(() => { Controller.OutgoingFax(cmd.RecipientPhoneNumber, cmd.RecipientName,  this); });
			});
			// Config
			_AppIntServer.CommandHandlers[IntCommandName.Config] = ((cmd, session) => {
				// The Config command is answered directly, without the dispatcher, replying on the
				// same session with brand and the enabled call, SMS and fax flags.
				Configuration.General config = Configuration.General.Get();
				Common.ConfigData configData = new Common.ConfigData {
					Brand = config.Brand,
					EnableCall = config.EnabledCall,
					EnableSms = config.EnabledSms,
					EnableFax = config.EnabledFax
				};
				_AppIntServer.Send(IntCommandName.Config, configData, session);
			});
		}

		/*!
		* \brief Configure log adapder
		*/
		private void ConfigureLog(){

			// Configure logger
			log4net.Repository.Hierarchy.Hierarchy hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();

			// Create layout
			PatternLayout patternLayout = new PatternLayout();
			// A line reads as date, thread in brackets, level left-aligned to five characters such
			// as "INFO ", logger name, then the message.
			patternLayout.ConversionPattern = "%date [%thread] %-5level %logger - %message%newline";
			patternLayout.ActivateOptions();
			// Create appender for rolling log-files
			RollingFileAppender roller = new RollingFileAppender();
			roller.AppendToFile = false;
			roller.File = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ZuluFiles/Logs/ZuluIntegrationCenterMac.log";
			roller.Layout = patternLayout;
			// Rolling by size keeps the active file plus at most five backups, each up to 1GB.
			roller.MaxSizeRollBackups = 5;
			roller.MaximumFileSize = "1GB";
			roller.RollingStyle = RollingFileAppender.RollingMode.Size;
			// With a static name, writing always goes to the same file name and only the rolled
			// backups get numbered names.
			roller.StaticLogFileName = true;
			roller.ActivateOptions();
			hierarchy.Root.AddAppender(roller);

			// Create appender for console
			ConsoleAppender consoleAppender = new ConsoleAppender();
			consoleAppender.Layout = patternLayout;
			consoleAppender.ActivateOptions();
			hierarchy.Root.AddAppender(consoleAppender);

			// The root level Info drops Debug messages; Configured marks the repository as set up.
			hierarchy.Root.Level = Level.Info;
			hierarchy.Configured = true;
		}

		/*!
		* \brief Open call link with browser or outlook
		*/
		private void OpenCallLink(InCallData inCallData){
			if (inCallData != null) {
			    try {
			        switch (inCallData.Type) {
				        // Browser
						case Common.InCallType.Url:
				            // Open url
				            Uri webUri;
				            // Only absolute http or https addresses are opened; any other scheme
				            // or malformed URL is logged and ignored.
				            if (Uri.TryCreate (inCallData.Url, UriKind.Absolute, out webUri)
				                && (webUri.Scheme == Uri.UriSchemeHttp || webUri.Scheme == Uri.UriSchemeHttps)) {
				                Process.Start (webUri.AbsoluteUri);
				            } else {
				                _Logger.ErrorFormat ("Call link is not a web address: {0}", inCallData.Url);
				            }
				            break;
				        // Outlook
						case Common.InCallType.Contact:
				            // Popup outlook contact info
				            try {
				                // For contact calls the URL field is passed to the Outlook helper,
				                // and its errors are logged without reaching the outer handler.
				                OutlookHelper.SelectOutlookContact (inCallData.Url);
				            }
				            catch (Exception ex) {
				                _Logger.ErrorFormat ("Outlook contact info display error: {0}", ex.Message);
				            }
				            break;
			        }
			    } catch (Exception ex) {
			        // The outer catch logs any other failure from the switch, so a bad call link
			        // never propagates out of the event handler.
			        _Logger.ErrorFormat (string.Format ("Outlook contact info display error: {0}", ex.Message));
			    }
			}
		}
		#endregion

	}
}
