/*
 * Describes the fax history grid as five columns. Bindings are property paths on
 * StorageItem<StorageFaxData>, so "Data.Phone" reaches the item's Data.Phone. Indexes outside 0 to
 * 4 give an empty title and binding and a text type.
 */
namespace ZuluStorage
{
    public class HistoryFormContextFax : HistoryFormContext<StorageFaxData>
    {
        public HistoryFormContextFax(string title, StorageFolder<StorageFaxData> storage)
            :base(title, storage)
        {
        }

        public override int GetColumnCount()
        {
            return 5;
        }
        public override string GetColumnTitle(int colNumber)
        {
            switch (colNumber)
            {
                case 0: return "Date & Time";
                case 1: return "Dir";
                case 2: return "Phone";
                case 3: return "Files";
                case 4: return "Folder";
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the folder column is a link; it binds to FolderAsUri, which builds a Uri from
        /// FileFolder as StorageFolderFaxes.GetItems returns it.
        /// </summary>
        public override HistoryColumnType GetColumnType(int colNumber)
        {
                switch (colNumber)
                {
                    case 4: return HistoryColumnType.Link;
                }

            return HistoryColumnType.Text;
        }

        public override string GetColumnBinding(int colNumber)
        {
            switch (colNumber)
            {
                case 0: return "DT";
                case 1: return "Direction";
                case 2: return "Data.Phone";
                // The count comes from the fax data when the entry is added, not from the files
                // now on disk.
                case 3: return "Data.NumberOfFiles";
                case 4: return "Data.FolderAsUri";
            }

            return string.Empty;
        }
    }
}
