using System.Diagnostics;
using AppKit;

namespace ZuluintegrationCenterMac
{
    /// <summary>
    /// Adds or removes this application from the login items through System Events.
    /// </summary>
    public static class AutoRunMac
    {
        public static void On()
        {
            var process1 = new Process();
            process1.StartInfo.FileName = "/usr/bin/osascript";
            process1.StartInfo.WorkingDirectory = "./";
            process1.StartInfo.UseShellExecute = false;
            process1.StartInfo.RedirectStandardOutput = true;
            process1.StartInfo.CreateNoWindow = true;
            // Assumes the app is installed at /Applications/ZuluMac.app.
            process1.StartInfo.Arguments = "-e 'tell application \"System Events\" to make login item at end with properties {path:\"/Applications/ZuluMac.app\", hidden:false}'";
            process1.EnableRaisingEvents = true;
            process1.Exited += (s, e) => process1.Close();
            process1.Start();
        }

        public static void Off()
        {
                        var process1 = new Process();
            process1.StartInfo.FileName = "/usr/bin/osascript";
            process1.StartInfo.WorkingDirectory = "./";
            process1.StartInfo.UseShellExecute = false;
            process1.StartInfo.RedirectStandardOutput = true;
            process1.StartInfo.CreateNoWindow = true;
            // Removes the login item by the name ZuluMac; neither method waits for the script or
            // checks its result, and each releases its process once the script ends.
            process1.StartInfo.Arguments = "-e 'tell application \"System Events\" to delete login item \"ZuluMac\"'";
            process1.EnableRaisingEvents = true;
            process1.Exited += (s, e) => process1.Close();
            process1.Start();
        }
    }   
}
