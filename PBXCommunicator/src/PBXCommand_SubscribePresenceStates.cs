namespace PBXCommunicator {

    /// <summary>This command subscribes to presenceStates type notifications. 
    /// The subscribed notification can be different based on the transfer method you're using.
    /// Once the subscribtion is for example Push the 
    /// Received data param docmentation. Once this command is sent the PBX 
    /// sends all presence notifications from all extensions assigned to 
    /// the logged in user - look at PBXCommand_Login UserData. 
    /// On Push subscribed clients further presence states notifications are received.</summary>
    public class PBXCommand_SubscribePresenceStates : PBXTypedCommand {
        
        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_SubscribePresenceStates() {
            // Same type as the presence pull and push. The command "subscribe" is what registers
            // for ongoing notifications.
            Command = "subscribe";
            Type = "presence";
        }
    }
}
