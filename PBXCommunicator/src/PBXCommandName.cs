/*
 * Command-name strings for PBX commands; PBXCommunicator.Unsubscribe acts only on commands whose
 * name equals Unsubscribe.
 */
namespace PBXCommunicator
{
    public class PBXCommandName
    {
        public const string Login = "login";
        public const string Push = "push";
        public const string Pull = "pull";
        public const string Subscribe = "subscribe";
        public const string Unsubscribe = "unsubscribe";
        public const string Subscription = "subscription";
    }
}
