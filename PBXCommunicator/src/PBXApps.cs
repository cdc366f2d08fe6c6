namespace PBXCommunicator {

    /// <summary>Class collecting all method names in PBXCommunicator.</summary>
    public class PBXApps {

        /// <summary>Method name on the PBX for Calls.</summary>
        public const string Call = "call"; // PBXCommand_Dial
        
        /// <summary>Method name on the PBX for Sms.</summary>
        public const string Sms = "sms"; // PBXCommand_SendSms

        /// <summary>Method name on the PBX for Fax.</summary>
        public const string Fax = "fax"; // PBXCommand_SendFax
    }
}
