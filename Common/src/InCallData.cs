namespace Common
{
    /// <summary>
    /// How an incoming call is popped: a URL opened in the browser or a contact opened in Outlook.
    /// </summary>
    public enum InCallType { None, Url, Contact }

    public class InCallData
    {
        public string Action { get; set; }
        public string PhoneNumber { get; set; }
        public string CallerId { get; set; }
        public InCallType Type { get; set; }
        public string Url { get; set; }
    }
}
