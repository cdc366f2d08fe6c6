namespace PBXCommunicator {

    /// <summary>Removes the subscription. For more info about the subscribing
    /// please look at PBXCommand_SubscribeSms</summary>
    public class PBXCommand_UnsubscribeSms : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_UnsubscribeSms() {
            // Carries no did, so this cannot target a single DID. Which subscriptions the server
            // removes is up to the server.
            Command = "unsubscribe";
            Type = "sms";
        }
    }
}
