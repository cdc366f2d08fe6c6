/*
 * Turns launching at user logon on or off through a value under the current user's Run key that
 * holds the entry assembly's file path. The static constructor captures the path once. The getter
 * reports true only when the stored value matches that path, and the setter writes or deletes the
 * value.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace Configuration
{
    public static class RunAtStart
    {
        private const string KeyName = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Absolute form for the Registry.GetValue and SetValue helpers; KeyName above is relative
        /// to Registry.CurrentUser for OpenSubKey.
        /// </summary>
        private const string KeyFullName = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = @"Zulu";

        #region Properties
        /// <summary>Gets or sets Run at Windows startup value.</summary>
        public static bool Value
        {
            get
            {
                // Null means the Run key is missing; a missing value yields the empty-string
                // default, which does not match the executable path.
                object path = Registry.GetValue(KeyFullName, ValueName, string.Empty);
                if (path != null)
                {
                    string pathString = path.ToString();
                    // Case-insensitive, so a path stored with different letter case still counts
                    // as enabled, while a different path reports false.
                    return String.Compare(pathString, ExePath, true) == 0;
                }

                return false;
            }
            set
            {
                if (value == true)
                {
                    // The kind is inferred from the string, so this stores a string value that
                    // replaces any earlier path.
                    Registry.SetValue(KeyFullName, ValueName, ExePath);
                }
                else
                {
                    // Opens the Run key writable; deleting is skipped when the key or value is
                    // missing, so turning it off twice does not throw.
                    Microsoft.Win32.RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName, true);
                    if (key != null)
                    {
                        if (key.GetValue(ValueName) != null)
                        {
                            key.DeleteValue(ValueName);
                        }
                        key.Close();
                    }
                }
            }
        }
        #endregion

        #region Fields
        private static string ExePath;
        #endregion

        #region Construction
        static RunAtStart()
        {
            ExePath = Assembly.GetEntryAssembly().Location;
        }
        #endregion
    }
}
