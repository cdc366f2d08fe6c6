/*
 * Generic history entry: the direction, the timestamp DT, and the Data payload, serialized as XML
 * by StorageFolder.
 */
using System;

namespace ZuluStorage
{
    public class StorageItem<T>
    {
        public StorageItem()
        {
        }

        public enum EDirection { Incoming, Outgoing }

        public EDirection Direction { get; set; }
        public DateTime DT { get; set; }
        public T Data { get; set; }
    }
}
