namespace PBXCommunicator {

    /// <summary>Pull request for user presence states.</summary>
    public class PBXCommand_GetPresenceStates : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_GetPresenceStates() {
            // Returns the list of valid presence state ids. A sid passed to
            // PBXCommand_SetPresenseState should come from this reply.
            Command = "pull";
            Type = "presencestates";
        }
    }
}
