/*
 * Keeps a list of StorageItem<T> entries in memory and persists it as one XML file per payload
 * type. Subclasses call Add, which appends an entry, raises StorageChanged and starts a background
 * Write. Write first runs Cleanup, which drops the oldest entries until the size limit and the age
 * limit both hold, and then saves the list. The list itself serves as the lock for every access.
 * Read replaces the list from the file, and GetItems returns a sorted copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using log4net;

namespace ZuluStorage
{
    public class StorageFolder<T>
    {
        /// <summary>
        /// The list is also the lock object, so Read fills it in place and never replaces it.
        /// </summary>
        protected List<StorageItem<T>> _Items = new List<StorageItem<T>>();
        protected string _FolderPath = string.Empty;
        protected ILog _Log = LogManager.GetLogger(typeof(StorageFolder<T>));
        /// <summary>
        /// This is a plain delegate field, not an event, so assigning it replaces any earlier
        /// handler.
        /// </summary>
        public Action StorageChanged;

        private int _MaxSizeMb = 10;
        private TimeSpan _StorageTime = new TimeSpan(14, 0, 0, 0);

        public StorageFolder(string folderPath, int maxSizeMb, TimeSpan storageTime)
        {
            _FolderPath = folderPath;
            _MaxSizeMb = maxSizeMb;
            _StorageTime = storageTime;
        }

        public void Read()
        {
            try
            {
                string fullFile = FullFileName;
                if (File.Exists(fullFile))
                {
                    var xmlSerializer = new XmlSerializer(typeof(List<StorageItem<T>>));
                    using (StreamReader streamReader = new StreamReader(fullFile))
                    {
                        lock (_Items)
                        {
                            // Replaces the contents of the list, which is also the lock, with the
                            // file contents. Items added in memory before Read are dropped.
                            var items = xmlSerializer.Deserialize(streamReader) as List<StorageItem<T>>;
                            _Items.Clear();
                            _Items.AddRange(items);
                        }
                        // The handler runs outside the lock, so it can call GetItems without
                        // blocking on this thread's own lock.
                        OnStorageChanged();
                    }
                }
                // This line also runs when the file is missing; the count is then whatever the
                // list already holds.
                _Log.DebugFormat("Storage reading done, {0} items", _Items.Count);
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat("Error reading storage: {0}", ex.Message);
            }
        }

        public virtual IEnumerable<StorageItem<T>> GetItems()
        {
            lock (_Items)
            {
                // The copy sorted newest first lets callers enumerate it without holding the lock.
                return _Items.OrderByDescending(i => i.DT).ToList();
            }
        }

        public async void Write()
        {
            try
            {
                // Cleanup runs before the save, so entries past the limits never reach the file.
                Cleanup();

                Directory.CreateDirectory(_FolderPath);
                string fullFile = FullFileName;

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<StorageItem<T>>));

                // One save at a time: writes from quick additions would collide on the file.
                lock (_Items)
                using (StreamWriter file = new StreamWriter(fullFile))
                {
                    xmlSerializer.Serialize(file, _Items);

                    file.Flush();
                    file.Close();
                }
                _Log.DebugFormat("Storage write done, {0} items", _Items.Count);
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat("Error writing storage: {0}", ex.Message);
            }
        }

        protected void OnStorageChanged()
        {
            if (StorageChanged != null) 
            {
                StorageChanged();
            }
        }

        protected void Add(T data, StorageItem<T>.EDirection direction, DateTime dt)
        {
            lock (_Items)
            {
                StorageItem<T> newItem = new StorageItem<T>
                {
                    DT = dt,
                    Data = data,
                    Direction = direction
                };

                _Items.Add(newItem);
            }
            OnStorageChanged();

            // Saving runs on a thread-pool task, so Add returns before the file is written; Write
            // logs its own errors.
            Task.Run(() => { Write(); });
        }

        /// <summary>
        /// Size is measured as the length of the serialized XML.
        /// </summary>
        protected virtual long GetSize()
        {
            // The whole list is serialized into memory just to measure it, so each call costs a
            // full serialization.
            var xmlSerializer = new XmlSerializer(typeof(List<StorageItem<T>>));
            MemoryStream memoryStream = new MemoryStream();
            lock (_Items)
            {
                xmlSerializer.Serialize(memoryStream, _Items);
            }

            return memoryStream.Length;
        }

        /// <summary>
        /// RemoveItem takes no lock of its own; Cleanup calls it while holding the lock on _Items.
        /// </summary>
        protected virtual void RemoveItem(StorageItem<T> item)
        {
            _Items.Remove(item);
        }

        /// <summary>
        /// The file name depends on the payload type, for example ZuluStorage_StorageSMSData.xml
        /// for StorageSMSData, so SMS and fax folders can share one directory.
        /// </summary>
        private string FullFileName { get { return Path.Combine(_FolderPath, string.Format("ZuluStorage_{0}.xml", typeof(T).Name)); } }

        private void Cleanup()
        {
            lock (_Items)
            {
                // The loop removes the oldest entry and measures again. With a limit of 10, the
                // list must fit in 10 * 1024 * 1024 = 10485760 bytes; the L suffix keeps the
                // product in long.
                long size = GetSize();
                StorageItem<T> oldestItem = FindOldestItem();
                while ((size > (_MaxSizeMb * 1024L * 1024L))
                    || ((oldestItem != null) && (oldestItem.DT < (DateTime.Now - _StorageTime))))
                {
                    // When the list is empty but the size is still over the limit (the XML of an
                    // empty list is not zero bytes), there is nothing left to remove, so the loop
                    // stops.
                    if (oldestItem != null)
                    {
                        RemoveItem(oldestItem);
                        size = GetSize();
                        oldestItem = FindOldestItem();
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // The event fires after every Cleanup, even when nothing was removed.
            OnStorageChanged();
        }

        private StorageItem<T> FindOldestItem()
        {
            StorageItem<T> res = null;

            foreach (var item in _Items)
            {
                // The strict comparison keeps the first of several entries that share the earliest
                // DT.
                if (res == null || res.DT > item.DT)
                {
                    res = item;
                }
            }

            return res;
        }
    }
}
