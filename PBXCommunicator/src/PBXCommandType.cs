namespace PBXCommunicator {
    
    /// <summary>Command types of responses from the PBX to the app.</summary>
    public class PBXCommandType {

        /// <summary>Type to be obtained with a PBXCommand_GetPresenceStates</summary>
        public const string PresenceStates = "presencestates";
        
        /// <summary>Type to be obtained with a PBXCommand_GetExtensionState.</summary>
        public const string Presence = "presence";
        
        /// <summary>Type to be obtained with a PBXCommand_Dial or by PBXCommand_SubscribeCall.</summary>
        public const string Call = "call";

        /// <summary>Type to be obtained with a PBXCommand_SmsGetAllDids.</summary>
        public const string SmsDids = "smsdids";
        
        /// <summary>Type to be obtained with a PBXCommand_SendSms or by PBXCommand_SubscribeSms.</summary>
        public const string Sms = "sms";

        /// <summary>Type to be obtained with a PBXCommand_SendFax or by PBXCommand_SubscribeFax.</summary>
        public const string Fax = "fax";

        /// <summary>Type to be obtained with a PBXCommand_Ping.</summary>
        public const string Ping = "ping";

        /// <summary>Type to be obtained with a PBXCommand_Config.</summary>
        public const string Config = "config";
    }
}
