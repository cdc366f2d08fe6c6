/*
 * Carries a phone number and message text; each instance gets a new Guid when constructed.
 */
using System;

namespace Common
{
    public class InSmsData
    {
        public InSmsData()
        {
            Guid = Guid.NewGuid();
        }

        public string PhoneNumber { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Settable, so the constructor's Guid can be overwritten afterward.
        /// </summary>
        public Guid Guid { get; set; }
    }
}
