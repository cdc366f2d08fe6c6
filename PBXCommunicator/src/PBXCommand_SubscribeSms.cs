using Newtonsoft.Json;

namespace PBXCommunicator {

    /// <summary>Log in with one of the profiles - PBX-Mobile User profile, SMS Only User profile 
    /// or PBX-Mobile User profile with sms permissions. Nofity the Sms protocol 
    /// and the clients push subscription. Send a subscribe command for the 
    /// didnumber obtained as one of the results from the PBXCommand_SmsGetAllDids 
    /// pull command. Once this command is sent the PBX sends all historical yet 
    /// unread text messages sent to the DID. On Push subscribed clients further sms 
    /// notifications are received as text messages arrive. 
    /// Once you send the SubscribeSms command from a different entity than the 
    /// one that subscribed on the DID, the first receiver gets a removing 
    /// notification. After the entity that subscribed successfully sends a different 
    /// Unsubscribe command, all other entities that subscribed for the same DID get a 
    /// removing notification. If the last client sends the 
    /// Unsubscribe command, the DID subscription removing notification is 
    /// sent to the administrator email set in PBX-Mobile Configuration.</summary>
    public class PBXCommand_SubscribeSms : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method, type and data objects.</summary>
        /// <param name="did">Text message recipient phone number in full or just its last four digits.</param>
        public PBXCommand_SubscribeSms(string did) {
            // Subscribing from a second client takes the DID away from the first, which then
            // receives a removing notification. Only one holder per DID should be assumed.
            Command = "subscribe";
            // Notifications for this subscription and replies to SendSms share the type "sms".
            // Handlers must use the payload to tell them apart.
            Type = "sms";
            // The did may be the full number or just its last four digits, for example "1234". It
            // is sent unchanged, so a short form only works if the server can match it to one of
            // the user's DIDs.
            Data = new DidData() { Did = did };
        }

        /// <summary>Command data objects in DidData format.</summary>
        [JsonProperty("data")]
        public DidData Data { get; private set; } // DidData

        // Command Data definition
        /// <summary>Text messages recipient DID</summary>
        public class DidData {
            /// <summary>Base data format.</summary>
            public DidData() {
            }

            /// <summary>Text message recipient phone number in full or just its last four digits.</summary>
            [JsonProperty("did")]
            public string Did { get; set; }
        }
    }
}
