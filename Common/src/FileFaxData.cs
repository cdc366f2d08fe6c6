using System.IO;

namespace Common
{
    /// <summary>A received fax file: its content in Base64 and its MIME type.</summary>
    public class FileFaxData_String
    {
        public string Base64 { get; set; }
        public string MimeType { get; set; }
    }

    /// <summary>A fax file to send: an open stream of its content and its MIME type.</summary>
    public class FileFaxData_Stream
    {
        public Stream Stream { get; set; }
        public string MimeType { get; set; }
    }
}
