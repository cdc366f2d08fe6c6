/*
 * JSON shape of the error object in a failed reply's "message" field, read by CheckCommandResult.
 */
using Newtonsoft.Json;

namespace PBXCommunicator
{
    public class PBXMessage
    {
        [JsonProperty("response")]
        public string Response { get; set; }

        [JsonProperty("actionid")]
        public string ActionId { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
