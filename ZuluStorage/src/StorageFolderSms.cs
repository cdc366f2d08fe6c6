/*
 * Records SMS history entries. Each Add method maps the incoming or outgoing message data onto
 * StorageSMSData and passes it to the base Add. The base Add raises StorageChanged and then saves
 * in the background. Errors are logged, not thrown.
 */
using System;
using Common;

namespace ZuluStorage
{
    public class StorageFolderSms : StorageFolder<StorageSMSData>
    {
        public StorageFolderSms(string folderPath, int maxSizeMb, TimeSpan storageTime)
            : base(folderPath, maxSizeMb, storageTime)
        {
        }

        public void AddIncoming(InSmsData inSmsData, DateTime dt)
        {
            try
            {
                // Incoming messages carry no own number, so MyPhone stays null for them.
                StorageSMSData data = new StorageSMSData()
                {
                    Phone = inSmsData.PhoneNumber,
                    Message = inSmsData.Message
                };

                Add(data, StorageItem<StorageSMSData>.EDirection.Incoming, dt);
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat("Error adding incoming SMS: {0}", ex.Message);
            }
        }

        public void AddOutgoing(OutSmsData outSmsData, DateTime dt)
        {
            try
            {
                StorageSMSData data = new StorageSMSData()
                {
                    Phone = outSmsData.RecipientPhoneNumber,
                    MyPhone = outSmsData.MyPhoneNumber,
                    Message = outSmsData.Message
                };

                // Only outgoing entries set MyPhone, taken from the sender's own number.
                Add(data, StorageItem<StorageSMSData>.EDirection.Outgoing, dt);
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat("Error adding outgoing SMS: {0}", ex.Message);
            }
        }
    }
}
