/*
 * Talks to the Outlook application through osascript. GetSelectedInOutlook runs a script that
 * returns the selected text only if that application is running, then reads and returns the
 * script's standard output, or an empty string when nothing is printed. SelectOutlookContact
 * starts a script that brings the application forward and opens matching contacts, and returns at
 * once.
 */
using System;
using System.Diagnostics;

namespace ZuluintegrationCenterMac
{
    public static class OutlookHelper
    {
        public static string GetSelectedInOutlook()
        {
            var process = new Process();
            process.StartInfo.FileName = "/usr/bin/osascript";
            process.StartInfo.WorkingDirectory = "./";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.Arguments = "-e 'if application \"Microsoft Outlook\" is running then' " +
                                  "-e 'tell application \"Microsoft Outlook\" to return selected text as string' " +
                                  "-e 'end if'";
            process.Start();

            string result = string.Empty;
            // ReadToEnd blocks until the script's output ends, so the loop body runs once and its
            // second check finds the end of the stream.
            while (!process.StandardOutput.EndOfStream)
            {
                result += process.StandardOutput.ReadToEnd();
            }
            process.Close();

            return result;
        }

        public static void SelectOutlookContact(string contactName)
        {
            var process = new Process();
            process.StartInfo.FileName = "/usr/bin/osascript";
            process.StartInfo.WorkingDirectory = "./";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            // Waits 15 seconds after activation, then opens every contact whose display name
            // matches exactly. The process is not awaited, and is released once it ends.
            process.StartInfo.Arguments = "-e 'tell application \"Microsoft Outlook\" to activate' " +
                "-e 'delay 15' " +
                "-e 'tell application \"Microsoft Outlook\"' " +
                "-e 'set listContact to every contact' " +
                "-e 'repeat with theContact in listContact' " +
                "-e 'if display name of theContact is equal to \"" + EscapeScriptString(contactName) + "\" as text then' " +
                "-e 'open theContact' " +
                "-e 'end if' " +
                "-e 'end repeat' " +
                "-e 'end tell'";
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) => process.Close();
            process.Start();
        }

        // Escapes a value for an AppleScript string literal placed inside a single-quoted argument
        private static string EscapeScriptString(string value)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // Backslashes are doubled first, so the backslashes added before quotes stay single.
            // For example, a"b becomes a\"b, and a\b becomes a\\b.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "'\\''");
        }
    }
}
