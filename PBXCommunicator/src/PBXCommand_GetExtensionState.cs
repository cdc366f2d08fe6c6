using Newtonsoft.Json;

namespace PBXCommunicator {

    /// <summary>Pull request for agent statuses for all agents assgined to the extension.</summary>
    public class PBXCommand_GetExtensionState : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_GetExtensionState() {
            // The type "presence" is shared with SetPresenseState and SubscribePresenceStates.
            // Only the command "pull" tells the server this is a read.
            Command = "pull";
            Type = "presence";
        }
    }
}
