using Newtonsoft.Json;

namespace PBXCommunicator
{
    /// <summary>
    /// One presence state as listed in the "states" of the presence states reply; Id is the sid
    /// that PBXCommand_SetPresenseState sends.
    /// </summary>
    public class PresenceState
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
