using System;
using System.IO;

namespace Common
{
    public static class Base64Converter
    {
        public static byte[] ConvertFromBase64(string base64)
        {
            return Convert.FromBase64String(base64);
        }

        /// <summary>Reads the stream from its current position to the end; the caller keeps it open.</summary>
        public static string ConvertToBase64(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }
    }
}
