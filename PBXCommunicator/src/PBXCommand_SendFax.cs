using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PBXCommunicator {

    /// <summary>For more info look at PBXCommand_SubscribeFax</summary>
    public class PBXCommand_SendFax : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method, type and data objects.</summary>
        /// <param name="numberTo">Fax recipient phone number</param>
        /// <param name="recipientName">Fax recipient name on the cover page</param>
        /// <param name="message">Fax message - cover page and filenames</param>
        /// <param name="myName">Fax sender name on the cover page</param>
        /// <param name="myTelephone">Fax sender telephone number on the cover page</param>
        /// <param name="myEmail">Fax sender e-mail address on the cover page</param>
        /// <param name="files">Fax sender file(s)</param>
        public PBXCommand_SendFax(string numberTo, string recipientName, string message, string myName, string myTelephone, string myEmail, IEnumerable<FileData> files) {
            // "push" with type "fax" sends a fax. The reply arrives as PBXCommandType.Fax,
            // alongside received-fax notifications.
            Command = "push";
            // Same type as Subscribe and UnsubscribeFax. Only the command distinguishes sending
            // from subscribing.
            Type = "fax";
            // files.ToList() enumerates the sequence once and stores a new list, so later changes
            // to the caller's sequence are not sent. A null files argument makes ToList throw
            // ArgumentNullException. An empty sequence produces an empty "files" array. List order
            // is kept, and it sets the page order of the fax.
            Data = new FaxData() { 
                To = numberTo,
                RecipientName = recipientName,
                Message = message,
                MyName = myName,
                MyTelephone = myTelephone,
                MyEmail = myEmail,
                Files = files.ToList(),};
        }

        /// <summary>Filename with Base64 formatted content and with mime type to be sent as part of the fax etc. document</summary>
        public class FileData {
            /// <summary>Base data format.</summary>
            public FileData() {}

            /// <summary>Base64 encoded string of the filename content</summary>
            [JsonProperty("data")]
            public string Data { get; set; }

            /// <summary>Mime type of the file content. Supported file formats are 
            /// pdf, tiff, tif, doc, rtf, xls, ppt, jpeg, jpg, txt.</summary>
            [JsonProperty("mime")]
            public string MimeType { get; set; }  
        }

        /// <summary>Command data objects in FaxData format. For more inforamtion
        /// on attributes please look at the constructor param documentation.</summary>
        [JsonProperty("data")]
        public FaxData Data { get; private set; } // FaxData

        // Command Data definition
        /// <summary>Fax data format</summary>
        public class FaxData {

            /// <summary>Base data format.</summary>
            public FaxData() { }

            /// <summary>Fax recipient number in any format that can be dialed from 
            /// the telephone keyboard.</summary>
            [JsonProperty("to")]
            public string To { get; set; }

            /// <summary>Fax recipient name on the cover page</summary>
            [JsonProperty("recipientname")]
            public string RecipientName { get; set; }

            /// <summary>Fax message - cover page and filenames</summary>
            [JsonProperty("message")]
            public string Message { get; set; }

            /// <summary>Sender name on the cover page</summary>
            [JsonProperty("myname")]
            public string MyName { get; set; }

            /// <summary>Sender telephone number in any format that can be dialed from 
            /// the telephone keyboard on the cover page</summary>
            [JsonProperty("mytelephone")]
            public string MyTelephone { get; set; }

            /// <summary>Sender e-mail address on the cover page</summary>
            [JsonProperty("myemail")]
            public string MyEmail { get; set; }

            /// <summary>One or more (the content cannot exceed 5MB) sender files to be faxed. 
            /// Please send content in Base64 encoding. For example file init.pdf with content 
            /// This is PDF content which equal to string can be sent as 
            /// "files":[{ "mime" : "application/pdf", "data": "QmFzZTY0IHJlcHJlc2VudGF0aW9uIG9mIHRoZSBmaWxlIGNvbnRlbnQ="}].
            /// Supported file formats are pdf, tiff, tif, doc, rtf, xls, ppt, jpeg, jpg, txt.
            /// The fax will be composed in the order of the attached files.</summary>
            [JsonProperty("files")]
            public List<FileData> Files { get; set; }
        }
    }
}
