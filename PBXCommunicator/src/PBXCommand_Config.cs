namespace PBXCommunicator {

    /// <summary>File that needs to be pulled later on from the PBX server. It contains application 
    /// constant values and presence states. It also type of texts that can be sent or that needs 
    /// to be subscribed to.</summary>
    public class PBXCommand_Config : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_Config() {
            // A "pull" of type "config". The reply arrives with the type PBXCommandType.Config, so
            // handlers match on that string.
            Command = "pull";
            Type = "config";
        }
    }
}
