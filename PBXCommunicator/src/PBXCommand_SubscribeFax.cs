namespace PBXCommunicator {
    /// <summary>This is similar to Sms protocol. Login with PBX-Mobile User 
    /// profile with fax permissions. Notify the Fax protocol and just wait for the 
    /// fax subscription notification so its possible to start receiving faxes 
    /// now. Once the subscription is successful fax notifications are received 
    /// each time a fax has been received. The only thing what is required is to 
    /// read all of the received faxes and notify that its operation is OK.</summary>
    public class PBXCommand_SubscribeFax : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method and type objects.</summary>
        public PBXCommand_SubscribeFax() {
            // No DID or other data is sent. The server decides which faxes the subscription covers
            // from the logged-in user.
            Command = "subscribe";
            Type = "fax";
        }
    }
}
