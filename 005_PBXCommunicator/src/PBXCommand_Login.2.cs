using Newtonsoft.Json;

namespace PBXCommunicator
{
    /// <summary>
    /// Hides the base Command with a new property so the serialized command name is always the
    /// login name.
    /// </summary>
    public class PBXCommand_Login : PBXCommand
    {
        [JsonProperty("data", Required = Required.Always)]
        public PBXLoginData Data { get; private set; }

        [JsonProperty("command", Required= Required.Always)]
        new public string Command { get { return Common.Const.PBXCommandName_Login; } }

        public PBXCommand_Login() : base()
        {
            Data = new PBXLoginData();
        }
    }

    public class PBXLoginData
    {
        [JsonProperty("username", Required=Required.Always)]
        public string UserName { get; set; }

        [JsonProperty("password", Required=Required.Always)]
        public string Password { get; set; }

        /// <summary>
        /// Takes the saved LastPing, and may be null when no state storage is used.
        /// </summary>
        [JsonProperty("lastConnected", Required = Required.AllowNull)]
        public string LastConnected { get; set; }
    }
}
