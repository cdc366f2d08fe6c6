using System;
using System.IO;
using System.Reflection;
using System.Threading;
using AppKit;
using Common;
using Configuration;
using Foundation;
using IntegrationServer;
using Xunit;
using ZuluintegrationCenterMac;
using ZuluStorage;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>The app's screens on the AppKit stand-in, driven by typed lines as a person drives them.</summary>
    public class AppTests : IDisposable
    {
        /// <summary>
        /// A static initializer, so the nib is loaded once for the class and the delegate keeps any
        /// storages that earlier tests assigned to it.
        /// </summary>
        static readonly AppDelegate App = LoadMainMenu();
        readonly StringWriter _screen = new StringWriter();
        readonly TextWriter _console = Console.Out;
        readonly string _dir = Path.Combine(Path.GetTempPath(), "zulu-app-" + Guid.NewGuid().ToString("N"));

        /// <summary>MainMenu joins AppDelegate and AppController as NSApplication.Main does.</summary>
        static AppDelegate LoadMainMenu()
        {
            NSApplication.Init();
            // The settings are read before the nib is loaded, so the singleton already holds the
            // stored values when the nib's objects are created and awoken.
            General.Get().Read();
            NSBundle.LoadNib("MainMenu", NSApplication.SharedApplication);
            return (AppDelegate)NSApplication.SharedApplication.Delegate;
        }

        public AppTests()
        {
            Directory.CreateDirectory(_dir);
            Console.SetOut(_screen);
        }

        public void Dispose()
        {
            // The console is restored before the folder is deleted, so the folder is removed even
            // after a test that left the console redirected.
            Console.SetOut(_console);
            Directory.Delete(_dir, true);
        }

        string Screen => _screen.ToString();

        /// <summary>Runs an integration server command through the handlers that the app assigns.</summary>
        static void Command(string name, string number, string text = null, string recipientName = null)
        {
            // The handlers are assigned again on every call; indexing CommandHandlers with a name
            // that has no handler throws KeyNotFoundException, and the session argument is passed
            // as null.
            typeof(AppDelegate).GetMethod("AssignCommandHandlersForCommunicationServer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(App, null);
            var server = (AppIntServer)typeof(AppDelegate).GetField("_AppIntServer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            server.CommandHandlers[name](new IntCommandFromClient { CommandName = name, RecipientPhoneNumber = number, Text = text, RecipientName = recipientName }, null);
        }

        [Fact]
        public void Job05_ConfigurationIsSavedAndReadBack()
        {
            NSApplication.TypeLines("menu Configuration", "set txPBXAddress 127.0.0.1", "set txPBXPort 8100", "set txPBXUserName bob",
                "set txPBXPassword pw", "set cbAutoPopup off", "set cbAutoRun off", "press OnSave:");
            Assert.Contains("[notification] Zulu: Zulu config: Config changes will apply after the application restart", Screen);

            // A fresh General is used so the check reads the stored values rather than fields on
            // the object that was edited; the two unchecked boxes come back as 0.
            var read = new General();
            read.Read();
            Assert.Equal(new object[] { "127.0.0.1", 8100, "bob", "pw", 0, 0 },
                new object[] { read.PBXSocketAddr, read.PBXSocketPort, read.PBXUserName, read.PBXPassword, read.AutoPopup, read.AutoRun });

            // The singleton is reread so the reopened window shows the saved settings; taking the
            // text after the last window header checks only that second window.
            General.Get().Read();
            NSApplication.TypeLines("menu Configuration", "press OnCancel:");
            Assert.Contains("txPBXUserName: bob", Screen.Substring(Screen.LastIndexOf("[window] Configuration")));
        }

        /// <summary>
        /// Waits until the saved file holds the text, reading it with the save's writes allowed (a
        /// plain read would make a save starting meanwhile fail), then gives the save time to close it.
        /// </summary>
        static void WaitSaved(string file, string text)
        {
            // SpinUntil gives up after 5000 ms and its result is ignored, so a save that never
            // happens shows up only in later assertions.
            SpinWait.SpinUntil(() =>
            {
                // FileMode.Open throws on a missing file, so its existence is checked first.
                if (!File.Exists(file))
                    return false;
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd().Contains(text);
            }, 5000);
            Thread.Sleep(100);
        }

        [Fact]
        public void Job12_SmsHistoryShowsStoredEntriesAndRefreshRereadsThem()
        {
            // The app's SMS storage is pointed at the temporary folder, and a second instance on
            // the same folder acts as another writer that the app's copy does not see.
            App.TheStorageFolderSMS = new StorageFolderSms(_dir, 10, TimeSpan.FromDays(14));
            App.TheStorageFolderSMS.AddIncoming(new InSmsData { PhoneNumber = "5551234", Message = "first" }, DateTime.Now);
            var other = new StorageFolderSms(_dir, 10, TimeSpan.FromDays(14));
            var file = Path.Combine(_dir, "ZuluStorage_StorageSMSData.xml");
            WaitSaved(file, "first");
            // other reads the file before adding, so its save keeps "first" and adds "second".
            other.Read();
            other.AddIncoming(new InSmsData { PhoneNumber = "5550000", Message = "second" }, DateTime.Now);
            WaitSaved(file, "second");

            // Text before the first "[table]" marker is what the window showed when it opened; the
            // refresh prints after that marker, with the list reread from the file.
            NSApplication.TypeLines("menu SMS History", "press OnRefresh:", "press OnClose:");
            var beforeRefresh = Screen.Substring(0, Screen.IndexOf("[table]"));
            Assert.Contains("columns: Date & Time | Dir | Phone | My Phone | Message", beforeRefresh);
            Assert.Contains("| Incoming | 5551234 |  | first", beforeRefresh);
            Assert.DoesNotContain("second", beforeRefresh);
            Assert.Contains("| Incoming | 5550000 |  | second", Screen.Substring(Screen.IndexOf("[table]")));
        }

        [Fact]
        public void Job13_FaxHistoryFolderDoubleClickOpensTheFaxFolder()
        {
            var pdf = Path.Combine(_dir, "offer.pdf");
            File.WriteAllText(pdf, "%PDF");
            App.TheStorageFolderFaxes = new StorageFolderFaxes(Path.Combine(_dir, "Faxes"), 10, TimeSpan.FromDays(14));
            var fax = new OutFaxData { RecipientPhoneNumber = "5559876" };
            fax.Files.Add(new FileInfo(pdf));
            var sent = DateTime.Now;
            // The outgoing fax copies offer.pdf into a new folder under Faxes.
            App.TheStorageFolderFaxes.AddOutgoing(fax, sent);

            // The row -1 double click is typed before row 0's; the assertions only check that row
            // 0 opens the fax folder.
            NSApplication.TypeLines("menu Fax History", "doubleclick -1 Folder", "doubleclick 0 Folder", "press OnClose:");
            // The name is built from the same sent value given to AddOutgoing, so it matches
            // exactly; a send at 09:05:03.042 ends in _09-05-03_042.
            var folder = Path.Combine(_dir, "Faxes", "O_" + sent.ToString("yyyy-MM-dd_HH-mm-ss_fff"));
            Assert.Contains("columns: Date & Time | Dir | Phone | Files | Folder", Screen);
            // The Folder column shows the folder as a file URI.
            Assert.Contains("| Outgoing | 5559876 | 1 | " + new Uri(folder).AbsoluteUri, Screen);
            Assert.Contains("[workspace] open " + folder, Screen);
            Assert.True(File.Exists(Path.Combine(folder, "offer.pdf")));
        }

        [Fact]
        public void Job15_AboutShowsTheLicenceText()
        {
            NSApplication.TypeLines("menu About", "press OnClose:");
            Assert.Contains("TextView:" + Environment.NewLine + "    Zulu Integration Center", Screen);
        }

        [Fact]
        public void Job17_IntegrationCommandsOpenTheirDialogsPrefilled()
        {
            // Each command opens its dialog, which the next typed press closes; the fax dialog's
            // close action is OnCloseClick: rather than OnClose:.
            Command(IntCommandName.OutgoingCall, "5551234");
            NSApplication.TypeLines("press OnClose:");
            Command(IntCommandName.OutgoingSms, "5550001", "Hi there");
            NSApplication.TypeLines("press OnClose:");
            Command(IntCommandName.OutgoingFax, "5550002", null, "Bob");
            NSApplication.TypeLines("press OnCloseClick:");
            Assert.Contains("[window] Outgoing call" + Environment.NewLine + "  PhoneNumber: 5551234", Screen);
            Assert.Contains("  RecipientPhone: 5550001" + Environment.NewLine + "  Message: Hi there", Screen);
            Assert.Contains("  tbRecipientPhone: 5550002" + Environment.NewLine + "  tbRecipientName: Bob", Screen);
        }

        [Fact]
        public void DialogsAlertOnAnInvalidNumberNoSenderNoFilesAndATooLargeFileAndStayOpen()
        {
            Command(IntCommandName.OutgoingCall, "5551234");
            NSApplication.TypeLines("set PhoneNumber abc", "press OnCall:", "press OnClose:");
            Assert.Contains("[alert] The phone number has an invalid format", Screen);
            Assert.DoesNotContain("no control", Screen);

            Command(IntCommandName.OutgoingSms, "5550001", "Hi");
            NSApplication.TypeLines("press OnSend:", "press OnClose:");
            Assert.Contains("[alert] No sender phone number selected", Screen);
            Assert.DoesNotContain("no control", Screen);

            var pdf = Path.Combine(_dir, "big.pdf");
            File.WriteAllText(pdf, "%PDF");
            // The limit is lowered on the shared settings and put back afterwards, so later tests
            // see the real limit.
            var limit = General.Get().MaxTransferFaxSizeMB;
            General.Get().MaxTransferFaxSizeMB = 0;
            // "call me" holds no digits, so the first send gets the format alert, the second gets
            // the no-files alert once a number is set, and the third gets the size alert once a
            // file is chosen.
            Command(IntCommandName.OutgoingFax, "call me");
            NSApplication.TypeLines("press OnSendClick:", "set tbRecipientPhone 5550002", "press OnSendClick:",
                "press OnAddFiles:", "choose " + pdf, "press OnSendClick:", "press OnCloseClick:");
            General.Get().MaxTransferFaxSizeMB = limit;
            // The search starts at the fax window, so the identical alert from the call dialog
            // earlier in this test cannot satisfy it.
            Assert.Contains("[alert] The phone number has an invalid format", Screen.Substring(Screen.IndexOf("[window] Outgoing fax")));
            Assert.Contains("[alert] No files to send", Screen);
            Assert.Contains("[alert] The file big.pdf size exceed maximumm allowed 0 MB", Screen);
        }
    }
}
