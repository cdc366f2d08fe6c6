namespace PBXCommunicator {

    /// <summary>Pull request for sms user DIDs that can be used to send a new text message or 
    /// send a subscription request for incoming texts messages for a specific DID. 
    /// A value in the result can then be used in PBXCommand_SubscribeSms.</summary>
    public class PBXCommand_SmsGetAllDids : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_SmsGetAllDids() {
            // Any did value in this reply can be passed to PBXCommand_SubscribeSms or used as the
            // sender in PBXCommand_SendSms.
            Command = "pull";
            Type = "smsdids";
        }
    }
}
