/*
 * Tests the SMS and fax history storages in fresh temporary folders. Each storage is given a size
 * limit and an age limit, and adding an entry prunes entries that break either one before saving
 * on a background task. WaitSaved and fixed sleeps let those saves finish before the files are
 * read. A restart is imitated by creating a new storage on the same folder and calling Read.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using Xunit;
using ZuluStorage;

namespace Core.Tests
{
    /// <summary>Job 14: history keeping, through the SMS and fax storages.</summary>
    public class StorageTests
    {
        static string NewFolder()
        {
            // This only builds a unique path; nothing is created here.
            return Path.Combine(Path.GetTempPath(), "zulu-storage-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Add prunes and saves on a background task: waits until the storage holds just the item
        /// expected, then gives the save time to close the file (reading it meanwhile would make
        /// the save fail).
        /// </summary>
        static void WaitSaved<T>(StorageFolder<T> storage, Func<StorageItem<T>, bool> lastKept)
        {
            // Polls up to 100 times 50 ms, about 5 s, then always sleeps 1 s more; a timeout falls
            // through to the assertions.
            for (int i = 0; i < 100; i++)
            {
                var items = storage.GetItems().ToList();
                if (items.Count == 1 && lastKept(items[0]))
                {
                    break;
                }
                Thread.Sleep(50);
            }
            Thread.Sleep(1000);
        }

        [Fact]
        public void SmsHistoryPrunesEntriesPastItsAge()
        {
            var sms = new StorageFolderSms(NewFolder(), 10, TimeSpan.FromDays(14));
            // Fifteen days is past the 14-day limit, so adding the newer entry prunes this one.
            sms.AddIncoming(new InSmsData { PhoneNumber = "5550001", Message = "old" }, DateTime.Now.AddDays(-15));
            sms.AddOutgoing(new OutSmsData { RecipientPhoneNumber = "5550002", MyPhoneNumber = "5551000", Message = "new" }, DateTime.Now);

            WaitSaved(sms, i => i.Data.Message == "new");

            var item = sms.GetItems().Single();
            Assert.Equal(StorageItem<StorageSMSData>.EDirection.Outgoing, item.Direction);
            Assert.Equal("5550002", item.Data.Phone);
            Assert.Equal("5551000", item.Data.MyPhone);
            Assert.Equal("new", item.Data.Message);
        }

        [Fact]
        public void SmsHistoryListsNewestFirstAndSavesQuickAdditionsOneAtATime()
        {
            var log = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            var folder = NewFolder();
            var sms = new StorageFolderSms(folder, 10, TimeSpan.FromDays(14));
            sms.AddIncoming(new InSmsData { PhoneNumber = "1", Message = "a" }, DateTime.Now.AddHours(-2));
            sms.AddIncoming(new InSmsData { PhoneNumber = "2", Message = "b" }, DateTime.Now);
            sms.AddIncoming(new InSmsData { PhoneNumber = "3", Message = "c" }, DateTime.Now.AddHours(-1));

            // The items come newest first: b (now), c (1 hour ago), a (2 hours ago).
            Assert.Equal(new[] { "2", "3", "1" }, sms.GetItems().Select(i => i.Data.Phone));

            // Seventeen quick additions bring the total to 20, which is still under the size limit
            // of 10, so none are pruned.
            for (int i = 4; i <= 20; i++)
            {
                sms.AddIncoming(new InSmsData { PhoneNumber = i.ToString(), Message = "m" }, DateTime.Now.AddHours(-i));
            }
            // The background saves get 2 s to finish before the file is read back and the log is
            // checked for write errors.
            Thread.Sleep(2000);
            var restarted = new StorageFolderSms(folder, 10, TimeSpan.FromDays(14));
            restarted.Read();
            Assert.Equal(20, restarted.GetItems().Count());
            Assert.DoesNotContain(log.GetEvents(), e => e.RenderedMessage.StartsWith("Error writing storage"));
        }

        [Fact]
        public void FaxHistoryCountsItsFilesTowardTheSizeDeletesThemWhenPrunedAndIsReadBackAfterARestart()
        {
            var folder = NewFolder();
            // The limit of 2 is a size in MB: 1.5 MB plus 1 MB of files is about 2.46 MB, too much
            // for both faxes.
            var faxes = new StorageFolderFaxes(folder, 2, TimeSpan.FromDays(14));
            var big = new InFaxData { SenderPhoneNumber = "5550003" };
            big.Files.Add(new FileFaxData_String { Base64 = Convert.ToBase64String(new byte[1500 * 1024]), MimeType = "application/pdf" });
            faxes.AddIncoming(big, DateTime.Now.AddMinutes(-1));
            WaitSaved(faxes, i => i.Data.Phone == "5550003");
            var faxFolder = faxes.GetItems().Single().Data.FileFolder;
            // The stored file is named fax_ with its extension taken from the MIME type.
            Assert.Single(Directory.GetFiles(faxFolder, "fax_*.pdf"));

            var small = new InFaxData { SenderPhoneNumber = "5550004" };
            small.Files.Add(new FileFaxData_String { Base64 = Convert.ToBase64String(new byte[1024 * 1024]), MimeType = "image/tiff" });
            faxes.AddIncoming(small, DateTime.Now);
            WaitSaved(faxes, i => i.Data.Phone == "5550004");

            var restarted = new StorageFolderFaxes(folder, 2, TimeSpan.FromDays(14));
            restarted.Read();
            var kept = restarted.GetItems().Single();
            Assert.Equal("5550004", kept.Data.Phone);
            Assert.Equal(1, kept.Data.NumberOfFiles);
            // The size counts the decoded bytes (1048576), not the length of the base64 text.
            Assert.Equal(1024 * 1024, kept.Data.SizeOfFiles);
            Assert.Single(Directory.GetFiles(kept.Data.FileFolder, "fax_*.tiff"));
            // GetFiles throws on a missing folder, so the pruned fax's folder is still there, but
            // its files are deleted.
            Assert.Empty(Directory.GetFiles(faxFolder));
        }

        [Fact]
        public void OutgoingFaxKeepsCopiesOfItsFiles()
        {
            var source = Path.Combine(NewFolder(), "page.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllText(source, "pdf");
            var faxes = new StorageFolderFaxes(NewFolder(), 10, TimeSpan.FromDays(14));
            var outFax = new OutFaxData { RecipientPhoneNumber = "5550005" };
            outFax.Files.Add(new FileInfo(source));

            faxes.AddOutgoing(outFax, DateTime.Now);

            // No wait is needed: the item is listed as soon as AddOutgoing returns, and the copy
            // already exists.
            var item = faxes.GetItems().Single();
            Assert.Equal(StorageItem<StorageFaxData>.EDirection.Outgoing, item.Direction);
            Assert.Equal("pdf", File.ReadAllText(Path.Combine(item.Data.FileFolder, "page.pdf")));
            Assert.Equal(new Uri(item.Data.FileFolder), item.Data.FolderAsUri);
        }
    }
}
