/*
 * SMS payload: the other party's phone, the own phone for outgoing messages, and the text.
 */
namespace ZuluStorage
{
    public class StorageSMSData
    {
        public StorageSMSData()
        {
        }

        public string Phone { get; set; }
        public string MyPhone { get; set; }
        public string Message { get; set; }
    }
}
