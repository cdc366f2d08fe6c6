/*
 * Carries an inbound fax's sender number and its files; FileCount reads the list each time, so it
 * follows later additions.
 */
using System.Collections.Generic;

namespace Common
{
    public class InFaxData
    {
        public string SenderPhoneNumber { get; set; }
        public List<FileFaxData_String> Files { get; set; } = new List<FileFaxData_String>();
        public int FileCount { get { return Files.Count; } }
    }
}
