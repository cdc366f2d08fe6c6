/*
 * Stores fax history entries and their attachments. Each entry gets its own folder under
 * _FolderPath, named from the direction and the timestamp. Incoming attachments are decoded from
 * base64 into files, while outgoing ones are copied from disk. Their total bytes go into
 * SizeOfFiles, which GetSize adds to the XML length, so attachments count toward the size limit.
 * When Cleanup evicts an entry, RemoveItem deletes its files. Each Add method logs its errors and
 * does not throw.
 */
using System;
using System.IO;
using Common;

namespace ZuluStorage
{
    public class StorageFolderFaxes : StorageFolder<StorageFaxData>
    {
        public StorageFolderFaxes(string folderPath, int maxSizeMb, TimeSpan storageTime)
            : base(folderPath, maxSizeMb, storageTime)
        {
        }

        public void AddIncoming(InFaxData inFaxData, DateTime dt)
        {
            try
            {
                StorageFaxData data = new StorageFaxData()
                {
                    FileFolder = CreateItemFolder(StorageItem<StorageFaxData>.EDirection.Incoming, dt),
                    NumberOfFiles = inFaxData.FileCount,
                    Phone = inFaxData.SenderPhoneNumber,
                    SizeOfFiles = 0,
                };

                string folder = Path.Combine(_FolderPath, data.FileFolder);

                foreach (FileFaxData_String fs in inFaxData.Files)
                {
                    // SizeOfFiles sums the decoded bytes, not the length of the base64 text.
                    data.SizeOfFiles += SaveFileFromDataString(fs, folder);
                }

                Add(data, StorageItem<StorageFaxData>.EDirection.Incoming, dt);
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat("Error adding incoming fax: {0}", ex.Message);
            }
        }

        /// <summary>
        /// GetItems joins _FolderPath to each FileFolder so that the history grid's FolderAsUri
        /// sees a full path.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<StorageItem<StorageFaxData>> GetItems()
        {
            var res = base.GetItems();

            foreach (var i in res)
            {
                i.Data.FileFolder = Path.Combine(_FolderPath, i.Data.FileFolder);
            }

            return res;
        }


        public void AddOutgoing(Common.OutFaxData outFaxData, DateTime dt)
        {
            try
            {
                StorageFaxData data = new StorageFaxData()
                {
                    FileFolder = CreateItemFolder(StorageItem<StorageFaxData>.EDirection.Outgoing, dt),
                    NumberOfFiles = outFaxData.Files.Count,
                    Phone = outFaxData.RecipientPhoneNumber,
                    SizeOfFiles = 0,
                };

                string folder = Path.Combine(_FolderPath, data.FileFolder);

                // An attachment whose name is taken already is copied as name_2.ext, name_3.ext...
                foreach (FileInfo fi in outFaxData.Files)
                {
                    var destPath = Path.Combine(folder, fi.Name);
                    // The counter starts at 2, so the first renamed copy is name_2.ext.
                    for (int n = 2; File.Exists(destPath); n++)
                    {
                        destPath = Path.Combine(folder, string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(fi.Name), n, fi.Extension));
                    }
                    fi.CopyTo(destPath);
                    // The source file's length is counted; a failed copy throws before this line
                    // and is logged by the catch, and Add is not called.
                    data.SizeOfFiles += fi.Length;
                }

                Add(data, StorageItem<StorageFaxData>.EDirection.Outgoing, dt);
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat("Error adding outgoing fax: {0}", ex.Message);
            }
        }

        protected override long GetSize()
        {
            // base.GetSize takes the same lock again; the lock is re-entrant, so this thread does
            // not block. For example, 2 MB of XML plus 9 MB of attachments makes 11 MB, which is
            // over a 10 MB limit.
            lock (_Items)
            {
                var res = base.GetSize();

                foreach (var i in _Items)
                {
                    res += i.Data.SizeOfFiles;
                }

                return res;
            }
        }

        protected override void RemoveItem(StorageItem<StorageFaxData> item)
        {
            // The folder path is taken from the item before the item is removed. Only the files in
            // the folder are deleted; the directory itself is left in place.
            string fullFolder = Path.Combine(_FolderPath, item.Data.FileFolder);

            base.RemoveItem(item);

            DirectoryInfo faxFolder = new DirectoryInfo(fullFolder);
            foreach (FileInfo fi in faxFolder.GetFiles())
            {
                fi.Delete();
            }
        }


        private string CreateItemFolder(StorageItem<StorageFaxData>.EDirection direction, DateTime dt)
        {
            string dirName = string.Format("{0}_{1}", direction.ToString().Substring(0, 1), dt.ToString("yyyy-MM-dd_HH-mm-ss_fff"));

            Directory.CreateDirectory(Path.Combine(_FolderPath, dirName));

            return dirName;
        }

        private int SaveFileFromDataString(FileFaxData_String fs, string fullFolder)
        {
            var ticks = DateTime.Now.Ticks;
            var fileName = string.Format("fax_{0}.{1}", ticks, MIMEAssistant.GetFileExt(fs.MimeType));
            var path = Path.Combine(fullFolder, fileName);
            // When the tick-based name is taken, the tick value goes up by one until a free name
            // is found, so files saved in the same tick do not overwrite each other.
            while (File.Exists(path))
            {
                ticks++;
                path = Path.Combine(fullFolder, string.Format("fax_{0}.{1}", ticks, MIMEAssistant.GetFileExt(fs.MimeType)));
            }
            var bytes = Base64Converter.ConvertFromBase64(fs.Base64);
            using (var stream = File.Create(path))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            // The decoded byte count is returned so that the caller can add it to SizeOfFiles.
            return bytes.Length;
        }
    }
}
