namespace PBXCommunicator {

    /// <summary>Removes the subscription. For more info about the subscribing
    /// please look at PBXCommand_SubscribeCall</summary>
    public class PBXCommand_UnsubscribeCall : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_UnsubscribeCall() {
            // Uses the same "call" type as the subscription. The command alone tells the server to
            // stop rather than start.
            Command = "unsubscribe";
            Type = "call";
        }
    }
}
