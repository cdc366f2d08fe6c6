namespace PBXCommunicator {

    /// <summary>Http style ping. It will keep the underlaying WebSocket connection alive. 
    /// It needs to be used from time. to time if no other commands have been send to ensure 
    /// a keepalive state. Using of WebSocket ping messages is currently not recommended.</summary>
    public class PBXCommand_Ping : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_Ping() {
            // The ping is sent as an ordinary "pull" request, not as a WebSocket ping frame. Id is
            // not set here, so the caller has to copy it from the login result before sending.
            Command = "pull";
            Type = "ping";
        }
    }
}
