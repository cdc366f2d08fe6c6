namespace PBXCommunicator {

    /// <summary>This command subscribes to call type notifications. 
    /// The subscribed notification can be different based on the transfer method you're using.
    /// Once the subscribtion is for example Push the 
    /// Received data param docmentation. Once this command is sent the PBX 
    /// sends all historical call notifications from all extensions assigned to 
    /// the logged in user, updated from the lastconnected timestamp- 
    /// look at PBXCommand_Login UserData. On Push subscribed clients 
    /// further call notifications are received as there are updated. 
    /// Please remember the lastconnected timestamp for subsequent connects.</summary>
    public class PBXCommand_SubscribeCall : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_SubscribeCall() {
            // Subscribing replays call history starting from the lastconnected value sent at
            // login. Resubscribing can therefore deliver calls the client already has.
            Command = "subscribe";
            Type = "call";
        }
    }
}
