/*
 * Writes each file of a received fax into the given folder, decoding its Base64 content and naming
 * it FaxFile plus a timestamp and an extension from its MIME type. The folder is created when
 * missing. A failure on one file is logged, and the loop moves on to the next file.
 */
using System;
using System.IO;
using Common;
using Configuration;
using log4net;
using PBXCommunicator;

namespace ZuluintegrationCenterMac
{
    public static class FaxHandler
    {
        public static void SaveFax(string faxFolder, InFaxData inFaxData)
        {
            foreach (FileFaxData_String faxFileData in inFaxData.Files)
            {
                // The name uses a per-second timestamp; a name taken already in that second gets a
                // number: FaxFile_20240102030405_2.pdf.
                string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                string faxFileName = String.Format("{0}/{1}_{2}.{3}", faxFolder, "FaxFile",
                    stamp, MIMEAssistant.GetFileExt(faxFileData.MimeType));
                // Counting starts at 2, so the first clash gives _2, then _3, until a free name is
                // found.
                for (int n = 2; File.Exists(faxFileName); n++)
                {
                    faxFileName = String.Format("{0}/{1}_{2}_{3}.{4}", faxFolder, "FaxFile",
                        stamp, n, MIMEAssistant.GetFileExt(faxFileData.MimeType));
                }
                // Save the received fax
                try
                {
                    Directory.CreateDirectory(faxFolder);
                    byte[] data = Base64Converter.ConvertFromBase64(faxFileData.Base64);
                    using (FileStream f = File.Create(faxFileName))
                    {
                        f.Write(data, 0, data.Length);
                    }
                    
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat(
                    "Error saving file. File name: {0}. Error message: {1}", faxFileName, ex.Message);
                }
            }
        }

        public static ILog Logger
        {
            get
            {
                return LogManager.GetLogger(typeof(FaxHandler));
            }
        }
    }
}
