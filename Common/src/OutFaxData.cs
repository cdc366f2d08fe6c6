/*
 * Collects what an outgoing fax needs: recipient and sender details, a cover message and the
 * files, which are kept in a collection that raises change events when files are added or removed.
 */
using System.Collections.ObjectModel;
using System.IO;

namespace Common
{
    public class OutFaxData
    {
        public ObservableCollection<FileInfo> Files { get; set; } = new ObservableCollection<FileInfo>();
        public string RecipientPhoneNumber { get; set; }
        public string RecipientName { get; set; }
        public string Message { get; set; }
        public string MyPhoneNumber { get; set; }
        public string MyName { get; set; }
        public string MyEmail { get; set; }
    }
}
