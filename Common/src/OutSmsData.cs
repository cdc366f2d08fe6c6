/*
 * Carries an outgoing SMS: sender and recipient numbers and the text.
 */
namespace Common
{
    public class OutSmsData
    {
        public string RecipientPhoneNumber { get; set; }
        public string MyPhoneNumber { get; set; }
        public string Message { get; set; }
    }
}
