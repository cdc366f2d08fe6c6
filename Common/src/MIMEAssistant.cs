using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Maps the fax file formats to their MIME types and back. Extensions are given without the dot.
    /// </summary>
    public static class MIMEAssistant
    {
        private static readonly Dictionary<string, string> _Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "pdf", "application/pdf" },
            { "tiff", "image/tiff" },
            { "tif", "image/tiff" },
            { "doc", "application/msword" },
            { "rtf", "application/rtf" },
            { "xls", "application/vnd.ms-excel" },
            { "ppt", "application/vnd.ms-powerpoint" },
            { "jpeg", "image/jpeg" },
            { "jpg", "image/jpeg" },
            { "txt", "text/plain" },
            { "ps", "application/postscript" },
        };

        /// <summary>Example: "image/tiff" gives "tiff"; an unknown type gives "bin".</summary>
        public static string GetFileExt(string mimeType)
        {
            var pair = _Types.FirstOrDefault(t => string.Equals(t.Value, mimeType, StringComparison.OrdinalIgnoreCase));
            return pair.Key ?? "bin";
        }

        /// <summary>Example: "/tmp/a.PDF" gives "application/pdf"; an unknown extension gives "application/octet-stream".</summary>
        public static string GetMIMEType(string path)
        {
            string mimeType;
            return _Types.TryGetValue(Path.GetExtension(path).TrimStart('.'), out mimeType) ? mimeType : "application/octet-stream";
        }
    }
}
