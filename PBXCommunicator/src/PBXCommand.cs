using Newtonsoft.Json;

namespace PBXCommunicator {

    /// <summary>Base class of all commands sent to the PBX.</summary>
    public class PBXCommand {
        
        /// <summary>Base command definition.</summary>
        public PBXCommand() {}
        
        /// <summary>Command name.</summary>
        [JsonProperty("command")]
        public string Command { get; set; } // PBXCommand_Login, PBXCommand_Ping, PBXCommand_Config, PBXCommand_GetExtensionState, PBXCommand_Dial, PBXCommand_SubscribeCall, PBXCommand_UnsubscribeCall, PBXCommand_SubscribeSms, PBXCommand_UnsubscribeSms, PBXCommand_SendSms, PBXCommand_SubscribeFax, PBXCommand_UnsubscribeFax, PBXCommand_SendFax
    }
}
