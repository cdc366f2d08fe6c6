/*
 * XML-serializable state that holds LastPing as an int, plus a helper that turns a DateTime into
 * whole seconds since 1970.
 */
using System;

namespace ZuluStorage
{
    public class SavedState
    {
        public SavedState()
        {
        }

        public int LastPing { get; set; }

        public static int DateTimeToUnixTimestamp(DateTime dateTime)
        {
            return (int)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
