/*
 * Holds the application's per-user settings as properties, most of which carry a RegValue
 * attribute so the base class's Read and Write can map them to registry values under a fixed key
 * in HKEY_CURRENT_USER. Get hands out one shared instance. Its properties keep type defaults
 * (zero, null) until Read is called, since construction only stores the key name. Switches for
 * calls, SMS and fax are bits in one long mask exposed as boolean properties, and the brand string
 * is guarded by a lock. The mask, the brand and the three contact properties lack the attribute,
 * so they are never persisted.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Configuration
{
    public class General : RegistryKey
    {
        /// <summary>
        /// Bit set combining the three flags below; for example 5 (1 | 4) means calls and fax are
        /// enabled and SMS is off.
        /// </summary>
        private long _EnableMask;
        private const long _EnableCallMask = 1L;
        private const long _EnableSmsMask = 2L;
        private const long _EnableFaxMask = 4L;
        private string _Brand = string.Empty;
        /// <summary>
        /// Cached instance returned by Get, created on the first call.
        /// </summary>
        private static General _General; 

        #region Construction

        /// <summary>
        /// Passes the fixed key path to the base so Read and Write know where to look; no registry
        /// access happens here.
        /// </summary>
        public General() : base(RegistryKeyName)
        {/*nop*/}
        private const string RegistryKeyName = @"HKEY_CURRENT_USER\Software\Elnedex\Zulu";

        /// <summary>
        /// Returns the same instance on every call after the first; callers still need Read to load
        /// stored values.
        /// </summary>
        public static General Get()
        {
            if (_General == null)
            {
                _General = new General();
            }
            return _General;
        }
        #endregion

        /// <summary>
        /// The attribute gives the registry value name, the default used when the value is missing,
        /// and the kind used by Write.
        /// </summary>
        [RegValue("IntegrationSocketPort", 5006, RegistryValueKind.DWord)]
        public int IntegrationSocketPort { get; set; }

        [RegValue("PBXAddress", "", RegistryValueKind.String)]
        public string PBXSocketAddr { get; set; }

        [RegValue("PBXPort", 8002, RegistryValueKind.DWord)]
        public int PBXSocketPort { get; set; }

        [RegValue("PBXUserName", "", RegistryValueKind.String)]
        public string PBXUserName { get; set; }

        [RegValue("PBXPassword", "", RegistryValueKind.String)]
        public string PBXPassword { get; set; }

        [RegValue("UIUpdateTimeout", 1000, RegistryValueKind.DWord)]
        public int UIUpdateTimeout { get; set; }

        [RegValue("DisconnectTimeout", 2000, RegistryValueKind.DWord)]
        public int DisconnectTimeout { get; set; }

        /// <summary>
        /// Stored as a DWord, so Read gets an int back and converts it to long through
        /// Convert.ChangeType, e.g. 16 becomes 16L.
        /// </summary>
        [RegValue("MaxTransferFaxSizeMB", 16, RegistryValueKind.DWord)]
        public long MaxTransferFaxSizeMB { get; set; }

        /// <summary>
        /// No RegValue attribute, so Read and Write skip this and the next two properties; they
        /// only live in memory.
        /// </summary>
        public string MyName { get; set; }

        public string MyPhone { get; set; }

        public string MyEmail { get; set; }

        [RegValue("QueueFolder", @"C:\Zulu\Queue", RegistryValueKind.String)]
        public string QueueFolder { get; set; }

        [RegValue("PBXSocketTimeout", 1000, RegistryValueKind.DWord)]
        public int PBXSocketTimeout { get; set;}
        
        [RegValue("PopupTimeout", 5, RegistryValueKind.DWord)]
        public int PopupTimeout { get; set; }
        
        [RegValue("AutoPopup", 1, RegistryValueKind.DWord)]
        public int AutoPopup { get; set; }
        
        [RegValue("AutoCallOnClick", 0, RegistryValueKind.DWord)]
        public int AutoCallOnClick { get; set; }

        [RegValue("AutoRun", 0, RegistryValueKind.DWord)]
        public int AutoRun { get; set; }

        /// <summary>
        /// History keeping: the SMS and fax storages prune past these sizes (MB) and ages (days).
        /// </summary>
        [RegValue("HistorySMSSize", 10, RegistryValueKind.DWord)]
        public int HistorySMSSize { get; set; }

        [RegValue("HistorySMSTime", 14, RegistryValueKind.DWord)]
        public int HistorySMSTime { get; set; }

        [RegValue("HistoryFaxSize", 10, RegistryValueKind.DWord)]
        public int HistoryFaxSize { get; set; }

        [RegValue("HistoryFaxTime", 14, RegistryValueKind.DWord)]
        public int HistoryFaxTime { get; set; }

        /// <summary>
        /// Reads and replaces the whole flag set through Interlocked.Exchange; Write does not save
        /// it.
        /// </summary>
        public long EnableMask
        {
            get
            {
                long x = 0L;
                System.Threading.Interlocked.Exchange(ref x, _EnableMask);
                return x;
            }
            set
            {
                System.Threading.Interlocked.Exchange(ref _EnableMask, value);
            }
        } 

        /// <summary>
        /// Getter tests bit 1; setter sets or clears only that bit and leaves the SMS and fax bits
        /// alone, e.g. mask 6 set to true becomes 7.
        /// </summary>
        public bool EnabledCall
        {
            get
            {
                return ((EnableMask & _EnableCallMask) != 0L);
            }
            set
            {
                if (true == value)
                    EnableMask |= _EnableCallMask;
                else
                    EnableMask &= ~_EnableCallMask;
            }
        }

        /// <summary>
        /// Same pattern on bit 2.
        /// </summary>
        public bool EnabledSms
        {
            get
            {
                return ((EnableMask & _EnableSmsMask) != 0L);
            }
            set
            {
                if (value == true)
                    EnableMask |= _EnableSmsMask;
                else
                    EnableMask &= ~_EnableSmsMask;
            }
        }

        /// <summary>
        /// Same pattern on bit 4.
        /// </summary>
        public bool EnabledFax
        {
            get
            {
                return (EnableMask & _EnableFaxMask) != 0L;
            }
            set
            {
                if (value == true)
                    EnableMask |= _EnableFaxMask;
                else
                    EnableMask &= ~_EnableFaxMask;
            }
        }

        /// <summary>
        /// Never returns null: the setter maps null to an empty string, and the getter falls back
        /// to empty.
        /// </summary>
        public string Brand
        {
            get
            {
                string strReturn = string.Empty; 
                lock (_Brand)
                {
                    if (_Brand != null)
                        strReturn = _Brand; 
                }
                return strReturn; 
            }
            set
            {
                lock (_Brand)
                {
                    _Brand = value ?? string.Empty;
                }
            }
        }
    }

}
