/*
 * Describes the SMS history grid as five text columns. GetColumnType is not overridden, so every
 * column takes the base Text type. Bindings are property paths on StorageItem<StorageSMSData>, and
 * indexes outside 0 to 4 give empty strings.
 */
namespace ZuluStorage
{
    public class HistoryFormContextSMS : HistoryFormContext<StorageSMSData>
    {
        public HistoryFormContextSMS(string title, StorageFolder<StorageSMSData> storage)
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
                case 3: return "My Phone";
                case 4: return "Message";
            }

            return string.Empty;
        }

        public override string GetColumnBinding(int colNumber)
        {
            switch (colNumber)
            {
                case 0: return "DT";
                case 1: return "Direction";
                case 2: return "Data.Phone";
                // Only outgoing messages set MyPhone, so this column is empty for incoming rows.
                case 3: return "Data.MyPhone";
                case 4: return "Data.Message";
            }

            return string.Empty;
        }
    }
}
