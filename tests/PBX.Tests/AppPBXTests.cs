using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using AppKit;
using Foundation;
using PBXCommunicator;
using Xunit;
using ZuluintegrationCenterMac;
using ZuluStorage;
using Communicator = PBXCommunicator.PBXCommunicator;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PBX.Tests
{
    /// <summary>
    /// The app loaded from its MainMenu on the AppKit stand-in, with AppDelegate's handlers on the
    /// shared PBXCommunicator, logged in as alice to the PBX stand-in on loopback (ws://).
    /// </summary>
    public class AppFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pbx-app-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The server writes its log here; Pbx locks it while reading.
        /// </summary>
        public readonly StringWriter PbxOut = new StringWriter();
        readonly StringWriter _Screen = new StringWriter();
        readonly TextWriter _Console = Console.Out;
        public readonly TextWriter Screen;
        public readonly PBXServer.PBXServer Server;
        public readonly AppDelegate App;
        public readonly int Port;

        public AppFixture()
        {
            Directory.CreateDirectory(Dir);
            // The app and the communicator write from several threads, so all writes go through a
            // synchronized wrapper, and Shown reads under a lock on that wrapper.
            Screen = TextWriter.Synchronized(_Screen);
            Console.SetOut(Screen);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port is kept so a test can restart the server on the same address that the
            // communicator reconnects to.
            var port = Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var settings = PBXServer.PBXSettings.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pbxserver.json"));
            Server = new PBXServer.PBXServer(settings, Dir) { Out = PbxOut };
            // The server is started before the app logs in, so Start below has something to
            // connect to.
            Server.Start(port, null);

            NSApplication.Init();
            Configuration.General.Get().Read();
            NSBundle.LoadNib("MainMenu", NSApplication.SharedApplication);
            App = (AppDelegate)NSApplication.SharedApplication.Delegate;
            App.TheStorageFolderSMS = new StorageFolderSms(Path.Combine(Dir, "SMS"), 10, TimeSpan.FromDays(14));
            App.TheStorageFolderFaxes = new StorageFolderFaxes(Path.Combine(Dir, "Faxes"), 10, TimeSpan.FromDays(14));
            var c = Communicator.Get();
            // The private method attaches the app's handlers before Start, so no event from the
            // login is missed.
            typeof(AppDelegate).GetMethod("ConfigurePBXCommunicator", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(App, new object[] { c });
            c.Start("ws://localhost:" + port, "alice", "alice123", null);
        }

        public void Dispose()
        {
            // The communicator is stopped before its server, and the console is restored before
            // the folder is deleted.
            Communicator.Get().Stop();
            Server.Stop();
            Console.SetOut(_Console);
            Directory.Delete(Dir, true);
        }

        public string Shown
        {
            get { lock (Screen) return _Screen.ToString(); }
        }
    }

    /// <summary>The app's parts of the PBX jobs: tray, presence menu, dialogs, notifications, history.</summary>
    public class AppPBXTests : IClassFixture<AppFixture>
    {
        readonly AppFixture F;
        readonly int _Mark;
        static Communicator C => Communicator.Get();

        public AppPBXTests(AppFixture fixture)
        {
            F = fixture;
            Configuration.General.Get().DisconnectTimeout = 5000;
            // A test could otherwise start before the login is complete or before the presence
            // states and SMS ids have arrived.
            WaitFor(() => C.Status == PBXCommunicatorStatus.LoggedIn && C.CurrentPresenceState != null && C.PresenceStates.Count > 0 && C.SmsIds != null);
            // Output piles up across the whole class, so each test remembers where its own output
            // begins.
            _Mark = F.Shown.Length;
        }

        /// <summary>What the app has shown since the test began.</summary>
        string Screen => F.Shown.Substring(_Mark);

        string Pbx
        {
            get { lock (F.PbxOut) return F.PbxOut.ToString(); }
        }

        static void WaitFor(Func<bool> done)
        {
            Assert.True(SpinWait.SpinUntil(done, 5000), "timed out");
        }

        void Tick()
        {
            // The app's private timer handler is called directly, so the tray is redrawn at a
            // known moment rather than on the timer.
            typeof(AppDelegate).GetMethod("OnAppTimer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(F.App, null);
        }

        void Presence(string type)
        {
            // The line is typed into the server's console; the wait lasts until the communicator
            // has seen the change.
            F.Server.Type("presence alice " + type);
            WaitFor(() => C.CurrentPresenceState.Type == type);
        }

        [Fact]
        public void Job03_TrayFollowsTheConnectionAndThePresenceState()
        {
            Presence("dnd");
            // With the server gone the communicator drops to Disconnected, and the next tick draws
            // the disconnected tray.
            F.Server.Stop();
            WaitFor(() => C.Status == PBXCommunicatorStatus.Disconnected);
            Tick();
            Assert.Contains("[tray] tooltip Zulu PBX" + Environment.NewLine + "[tray] icon TrayDisconnected.png", Screen);

            Thread.Sleep(500); // the timer's period: the refused reopening has ended
            // The first tick after the restart starts the reconnection; the second, once logged in
            // again, draws dnd as the red icon.
            F.Server.Start(F.Port, null);
            Tick();
            WaitFor(() => C.Status == PBXCommunicatorStatus.LoggedIn);
            Tick();
            Assert.Contains("[tray] tooltip Zulu PBX: dnd" + Environment.NewLine + "[tray] icon TrayRed.png", Screen);
        }

        [Fact]
        public void Job04_PresenceSubmenuListsTheStatesAndSetsOne()
        {
            Presence("available");
            Tick();
            // The item path is the submenu title, which shows the current state, followed by the
            // state to choose.
            NSApplication.TypeLines("menu Presence State: available/away");
            WaitFor(() => C.CurrentPresenceState.Type == "away");
            Tick();
            // A bare menu line prints the menu; the submenu is now titled away, with an asterisk
            // marking the current state.
            NSApplication.TypeLines("menu");

            Assert.Contains("Presence of alice set to away", Pbx);
            Assert.Contains("  Presence State: away" + Environment.NewLine + "    available" + Environment.NewLine + "    * away", Screen);
            Assert.Contains("[tray] icon TrayYellow.png", Screen);
        }

        [Fact]
        public void Job06_OutgoingCallIsDialledAndNotified()
        {
            // The dialog is opened on the app's main thread, after which the typed press acts on
            // it.
            F.App.BeginInvokeOnMainThread(() => F.App.Controller.OutgoingCall("5551234", F.App));
            NSApplication.TypeLines("press OnCall:");
            WaitFor(() => Screen.Contains("[notification] Zulu: Outgong call success"));
            Assert.Contains("alice (201) dials 5551234", Pbx);
        }

        [Fact]
        public void Job07_OutgoingSmsIsSentRecordedAndNotified()
        {
            F.App.BeginInvokeOnMainThread(() => F.App.Controller.OutgoingSms("5559876", "Hello Bob", F.App));
            // The first send with "abc" raises the format alert and leaves the dialog open; the
            // corrected number is then sent.
            NSApplication.TypeLines("set MyPhone 15550002000", "set RecipientPhone abc", "press OnSend:", "set RecipientPhone 5559876", "press OnSend:");
            WaitFor(() => Screen.Contains("[notification] Zulu: Outgong SMS success"));
            Assert.Contains("[alert] The phone number has an invalid format", Screen);
            Assert.Contains("SMS from 15550002000 to 5559876: Hello Bob", Pbx);
            Assert.Contains(F.App.TheStorageFolderSMS.GetItems(), i => i.Direction == StorageItem<StorageSMSData>.EDirection.Outgoing
                            && i.Data.Phone == "5559876" && i.Data.MyPhone == "15550002000" && i.Data.Message == "Hello Bob");
        }

        [Fact]
        public void Job08_OutgoingFaxIsSentRecordedWithItsFilesAndNotified()
        {
            var pdf = Path.Combine(F.Dir, "offer.pdf");
            File.WriteAllText(pdf, "%PDF-1.4 offer");
            F.App.BeginInvokeOnMainThread(() => F.App.Controller.OutgoingFax("5553333", "Bob", F.App));
            NSApplication.TypeLines("press OnAddFiles:", "choose " + pdf, "press OnSendClick:");
            WaitFor(() => Screen.Contains("[notification] Zulu: Outgong fax success"));

            // The server's copy goes in a folder ending with the recipient number, with the file
            // renamed 1.pdf; the history's copy below keeps its original name.
            var sent = Directory.GetDirectories(Path.Combine(F.Dir, "faxes")).Single(d => d.EndsWith("_5553333"));
            Assert.Equal("%PDF-1.4 offer", File.ReadAllText(Path.Combine(sent, "1.pdf")));
            var item = F.App.TheStorageFolderFaxes.GetItems().Single(i => i.Data.Phone == "5553333");
            Assert.Equal("%PDF-1.4 offer", File.ReadAllText(Path.Combine(item.Data.FileFolder, "offer.pdf")));
        }

        [Fact]
        public void Job09_InboundCallIsNotified()
        {
            F.Server.Type("call 5557777 Mary Major");
            // This notification separates its lines with \n rather than Environment.NewLine.
            WaitFor(() => Screen.Contains("[notification] Zulu: Phone call from: 5557777\nMary Major"));
        }

        [Fact]
        public void Job10_IncomingSmsIsNotifiedAndRecorded()
        {
            F.Server.Type("sms 15550001000 5557777 See you at 5");
            WaitFor(() => Screen.Contains("[notification] Zulu: SMS from: 5557777: See you at 5"));
            // The history entry may be written after the notification is shown, so it gets its own
            // wait.
            WaitFor(() => F.App.TheStorageFolderSMS.GetItems().Any(i => i.Direction == StorageItem<StorageSMSData>.EDirection.Incoming
                            && i.Data.Phone == "5557777" && i.Data.Message == "See you at 5"));
        }

        [Fact]
        public void Job11_IncomingFaxIsNotifiedSavedAndRecorded()
        {
            var page = Path.Combine(F.Dir, "page.pdf");
            File.WriteAllText(page, "%PDF-1.4 page");
            File.WriteAllText(page + "2.pdf", "%PDF-1.4 page2");
            // The shared incoming folder under the home directory is cleared, so only this fax's
            // files are compared.
            var incoming = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ZuluFiles", "IncomingFiles");
            if (Directory.Exists(incoming))
                Directory.Delete(incoming, true);

            F.Server.Type("fax 5554444 " + page + " " + page + "2.pdf");
            WaitFor(() => Screen.Contains("[notification] Zulu: Fax from: 5554444"));

            WaitFor(() => F.App.TheStorageFolderFaxes.GetItems().Any(i => i.Data.Phone == "5554444"));
            var pages = new[] { "%PDF-1.4 page", "%PDF-1.4 page2" };
            // Both sides are sorted by content, so the file names and listing order do not matter.
            Assert.Equal(pages, Directory.GetFiles(incoming, "*.pdf").Select(File.ReadAllText).OrderBy(t => t));
            var item = F.App.TheStorageFolderFaxes.GetItems().Single(i => i.Data.Phone == "5554444");
            Assert.Equal(pages, Directory.GetFiles(item.Data.FileFolder).Select(File.ReadAllText).OrderBy(t => t));
        }
    }
}
