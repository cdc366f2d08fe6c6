namespace PBXCommunicator {

    /// <summary>Removes the presence subscription for the current client.</summary>
    public class PBXCommand_UnsubscribePresenceStates : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_UnsubscribePresenceStates() {
            // Ends the presence notifications started by SubscribePresenceStates, using the same
            // "presence" type.
            Command = "unsubscribe";
            Type = "presence";
        }
    }
}
