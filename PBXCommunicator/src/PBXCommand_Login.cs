using Newtonsoft.Json;

namespace PBXCommunicator {

    /// <summary>PBX User login command. This needs to be send on crated connection.
    /// Please see also PBXCommand_SubscribeCall documentation.</summary>
    public class PBXCommand_Login : PBXCommand {

        /// <summary>Constructor. Sets the command method and data objects.</summary>
        public PBXCommand_Login() {
            // Data is created here and its setter is private, so it is never null when serialized.
            // Callers fill UserName, Password and LastConnected on this instance rather than
            // replacing it.
            Data = new UserData(); 
            // "login" is the only command that derives from PBXCommand directly. It carries no
            // "type" or "id", because the user id is only known after this command succeeds.
            Command = "login";
        }

        /// <summary>Command data objects in UserData format.</summary>
        [JsonProperty("data")]
        public UserData Data { get; private set; }

        // Command Data definition
        /// <summary>PBX User login data format</summary>
        public class UserData {

            /// <summary>Base data format.</summary>
            public UserData() {
            }

            /// <summary>Username as in PBX user profile.</summary>
            [JsonProperty("username")]
            public string UserName { get; set; }

            /// <summary>Password as in PBX user profile.</summary>
            [JsonProperty("plaintext")]
            public string Password { get; set; }

            /// <summary>Last successful PBX connection. Used to pull only what has been 
            /// changed since then. So far only used in Call subscriptions.
            /// To Initiate it send 0</summary>
            [JsonProperty("lastconnected")]
            public int LastConnected { get; set; }
        }
    }
}
