using Newtonsoft.Json;

namespace PBXCommunicator {

    /// <summary>For more info look at PBXCommand_SubscribeSms</summary>
    public class PBXCommand_SendSms : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method, type and data objects.</summary>
        /// <param name="did">Message sender phone number (just the last four digits can be used
        /// if any Sms-available DID present for the user).</param>
        /// <param name="numberTo">Sms recipient phone number</param>
        /// <param name="message">Text message</param>
        public PBXCommand_SendSms(string did, string numberTo, string message) {
            // "push" with type "sms" sends a message. "subscribe" with the same type only listens.
            Command = "push";
            // Replies arrive with PBXCommandType.Sms, mixed in with incoming message
            // notifications.
            Type = "sms";
            // Did is serialized under the JSON name "from", not "did" as in SubscribeSms. Renaming
            // the property is fine, but the JsonProperty name must stay "from".
            Data = new SmsData() { Did = did, To = numberTo, Body = message };
        }

        /// <summary>Command data objects in SmsData format.</summary>
        [JsonProperty("data")]
        public SmsData Data { get; private set; }

        // Command Data definition
        /// <summary>Text message data format</summary>
        public class SmsData {

            /// <summary>Base data format.</summary>
            public SmsData() {
            }

            /// <summary>Message sender phone number (just the last four digits can be used
            /// if any Sms-available DID present for the user).</summary>
            [JsonProperty("from")]
            public string Did { get; set; }

            /// <summary>Sms recipient phone number</summary>
            [JsonProperty("to")]
            public string To { get; set; }

            /// <summary>Text message</summary>
            [JsonProperty("body")]
            public string Body { get; set; }
        }
    }
}
