using System;
using System.IO;
using Common;
using Configuration;
using log4net;
using PBXCommunicator;

namespace ZuluintegrationCenterMac
{
    /// <summary>
    /// Writes the files of a received fax into the given folder.
    /// </summary>
    public static class FaxHandler
    {
        public static void SaveFax(string faxFolder, InFaxData inFaxData)
        {
            foreach (FileFaxData_String faxFileData in inFaxData.Files)
            {
                // The name uses a per-second timestamp, so several files saved in the same second
                // get the same name, and each one replaces the file saved before it.
                string faxFileName = String.Format("{0}/{1}_{2}.{3}", faxFolder, "FaxFile",
                    DateTime.Now.ToString("yyyyMMddHHmmss"), MIMEAssistant.GetFileExt(faxFileData.MimeType));
                // Save the received fax
                try
                {
                    // Creates the folder on demand. A failure is logged and the loop moves on to
                    // the next file.
                    Directory.CreateDirectory(faxFolder);
                    FileStream f = File.Create(faxFileName);
                    byte[] data = Base64Converter.ConvertFromBase64(faxFileData.Base64);
                    f.Write(data, 0, data.Length);
                    f.Close();
                    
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
