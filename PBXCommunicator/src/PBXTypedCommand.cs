using Newtonsoft.Json;

namespace PBXCommunicator {
    /// <summary>Base class for typed commands. It adds the type of 
    /// the command and the user id of the logged in user as a part 
    /// of the command.</summary>
    public class PBXTypedCommand : PBXCommand {

        /// <summary>Base class constructor.</summary>
        public PBXTypedCommand() {}

        /// <summary>Type of the command.</summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>User id of the logged in user. It's extracted from the result of 
        /// PBX user login action.</summary>
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
