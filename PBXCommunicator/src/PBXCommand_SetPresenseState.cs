using Newtonsoft.Json;

namespace PBXCommunicator {

    /// <summary>Push command to change 'my' (=logged in user id) presence state known as state id 'sid'.</summary>
    public class PBXCommand_SetPresenseState : PBXTypedCommand {

        /// <summary>Constructor. Sets the command method, type and data objects.</summary>
        /// <param name="sid">Presence state id as obtained in the PBXCommand_GetPresenceStates 
        /// result command.</param>
        public PBXCommand_SetPresenseState(int sid) {
            // Same type as GetExtensionState and SubscribePresenceStates. The command "push" is
            // what makes this a state change.
            Command = "push";
            // Replies come back with PBXCommandType.Presence, the same type as the extension state
            // pull. Handlers cannot tell the two apart by type alone.
            Type = "presence";
            // The sid is fixed at construction and Data has a private setter. To change state,
            // build a new command instead of editing this one.
            Data = new StateData() { Sid = sid };
        }

        /// <summary>Command data objects in StateData format.</summary>
        [JsonProperty("data")]
        public StateData Data { get; private set; } // StateData

        // Command Data definition
        /// <summary>Presence state id</summary>
        public class StateData {
            /// <summary>Base data format.</summary>
            public StateData() {
            }

            /// <summary>Presence state id as obtained in the PBXCommand_GetPresenceStates 
            /// result command.</summary>
            [JsonProperty("sid")]
            public int Sid { get; set; }
        }
    }
}
