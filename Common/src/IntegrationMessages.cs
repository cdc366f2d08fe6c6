namespace Common
{
    /// <summary>Command names of the integration server's messages.</summary>
    public static class IntCommandName
    {
        public const string OutgoingCall = "OutgoingCall";
        public const string OutgoingSms = "OutgoingSms";
        public const string OutgoingFax = "OutgoingFax";
        public const string Config = "Config";
    }

    /// <summary>A JSON command that a local program sends to the integration server.</summary>
    public class IntCommandFromClient
    {
        public string CommandName { get; set; }
        public string RecipientPhoneNumber { get; set; }
        public string Text { get; set; }
        public string RecipientName { get; set; }
    }

    /// <summary>A message the integration server sends; Data holds the serialized payload.</summary>
    public class IntMessageFromServer
    {
        public string CommandName { get; set; }
        public string Data { get; set; }
    }

    /// <summary>Reply to the Config command: the brand and the enabled apps.</summary>
    public class ConfigData
    {
        public string Brand { get; set; }
        public bool EnableCall { get; set; }
        public bool EnableSms { get; set; }
        public bool EnableFax { get; set; }
    }
}
