namespace PBXCommunicator {

    /// <summary>Removes the fax subscription for the current client.</summary>
    public class PBXCommand_UnsubscribeFax : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_UnsubscribeFax() {
            // Carries no data and removes the fax subscription for this client only.
            Command = "unsubscribe";
            Type = "fax";
        }
    }
}
