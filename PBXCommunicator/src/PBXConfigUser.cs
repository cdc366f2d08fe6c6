using Newtonsoft.Json;

namespace PBXCommunicator
{
    /// <summary>
    /// The logged in user as given in the config reply's "user"; used on the fax cover page.
    /// </summary>
    public class PBXConfigUser
    {
        [JsonProperty("displayname")]
        public string DisplayName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }
    }
}
