/*
 * JSON shapes of the data the PBX pushes in subscription events: a call with caller identity and
 * an optional call-pop, a presence state, and an SMS. PBXCommunicator takes each event's "data"
 * token as text and deserializes it into one of these types with Newtonsoft.Json, using the
 * JsonProperty names as the wire keys.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Common
{
    public class PBXInData_Call
    {
        public class PBXInDataFrom
        {
            [JsonProperty("calleridname")]
            public string CallerIdName { get; set; }

            [JsonProperty("calleridnum")]
            public string CallerIdNum { get; set; }
        }

        public class PBXInDataCallPop
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }
        }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("callin")]
        public string Number { get; set; }

        [JsonProperty("from")]
        public PBXInDataFrom From { get; set; }

        /// <summary>
        /// callpop may be missing from an event; CallPop then stays null, and the call handler
        /// checks for that before reading Type or Url.
        /// </summary>
        [JsonProperty("callpop", Required=Required.Default)]
        public PBXInDataCallPop CallPop { get; set; }

        [JsonProperty("to")]
        public string To { get; set; }
    }

    public class PBXInData_Presence
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    public class PBXInData_Sms
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }
    }
}
