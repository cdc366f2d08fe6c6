/*
 * Turns launch-at-login on or off by running osascript with a one-line AppleScript that asks
 * System Events to add or remove a login item. On adds an entry by the application's path under
 * /Applications, while Off deletes an entry by its name. The two therefore undo each other only
 * when the added item carries that name.
 */
using System.Diagnostics;
using AppKit;

namespace ZuluintegrationCenterMac
{
    public static class AutoRunMac
    {
        public static void On()
        {
            var process = new Process();
            process.StartInfo.FileName = "/usr/bin/osascript";
            process.StartInfo.WorkingDirectory = "./";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.Arguments = "-e 'tell application \"System Events\" to make login item at end with properties {path:\"/Applications/ZuluMac.app\", hidden:false}'";
            process.EnableRaisingEvents = true;
            // The handler closes the Process once the script exits; Exited fires only because
            // EnableRaisingEvents was set on the line before.
            process.Exited += (s, e) => process.Close();
            process.Start();
        }

        public static void Off()
        {
            var process = new Process();
            process.StartInfo.FileName = "/usr/bin/osascript";
            process.StartInfo.WorkingDirectory = "./";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            // Removes the login item by the name ZuluMac; neither method waits for the script or
            // checks its result, and each releases its process once the script ends.
            process.StartInfo.Arguments = "-e 'tell application \"System Events\" to delete login item \"ZuluMac\"'";
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) => process.Close();
            process.Start();
        }
    }   
}
