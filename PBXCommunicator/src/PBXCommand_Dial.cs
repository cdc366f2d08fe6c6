using Newtonsoft.Json;

namespace PBXCommunicator {

    /// <summary>This command creates a call for the logged in user. Once 
    /// the call if finished it calls the PBXCommand_SubscribeCall that 
    /// behaves like a newly created connection. It means that you'll receive 
    /// all historical notifications since the lastconnected timstamp. 
    /// With the last call you need to figure out if it's your new call because 
    /// the notifications also contain calls transfered from other extensions.</summary>
    public class PBXCommand_Dial : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method, type and data objects.</summary>
        /// <param name="number">Number to call. It can be dialed in any format that it's possible to dial 
        /// from a telephone keyboard, including service codes such as *99 etc..</param>
        public PBXCommand_Dial(string number) {
            // "push" with type "call" starts a call. "subscribe" with the same type only listens
            // for calls.
            Command = "push";
            // The result comes back as PBXCommandType.Call, the same type as subscription
            // notifications. The new call has to be picked out from among historical and
            // transferred calls.
            Type = "call";
            // The number is passed through unchanged, so service codes such as "*99" reach the
            // server as typed. No validation or normalisation happens here.
            Data = new CallData() { Number = number };
        }

        /// <summary>Command data objects in CallData format.</summary>
        [JsonProperty("data")]
        public CallData Data { get; private set; }

        // Command Data definition
        /// <summary>Phone Number that needs to be dialed</summary>
        public class CallData {

            /// <summary>Base data format.</summary>
            public CallData() {
            }

            /// <summary>Number to call. It can be dialed in any format that it's possible to dial 
            /// from a telephone keyboard, including service codes such as *99 etc..</summary>
            [JsonProperty("number")]
            public string Number { get; set; }

        }
    }
}
