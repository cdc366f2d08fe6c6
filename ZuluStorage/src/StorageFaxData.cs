/*
 * Fax entry payload: the other party's phone, the number of attachments, their folder, and their
 * total size in bytes.
 */
using System;

namespace ZuluStorage
{
    public class StorageFaxData
    {
        public StorageFaxData()
        {
        }

        public string Phone { get; set; }
        public int NumberOfFiles { get; set; }
        public string FileFolder { get; set; }
        public long SizeOfFiles { get; set; }

        /// <summary>
        /// A new Uri is built on each read, so FileFolder must hold an absolute path when this is
        /// read.
        /// </summary>
        public Uri FolderAsUri { get { return new Uri(FileFolder); } }
    }
}
