/*
 * Adapts a StorageFolder<T> to a history grid. The grid reads a title, a column count, and for
 * each column index a header, a binding path and a display type, then binds the rows returned by
 * GetItems. The base class shows one text column bound to DT; subclasses override the column
 * methods for richer payloads. RereadStorage reloads the folder, and OnStorageChanged tells the
 * form to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZuluStorage
{
    public enum HistoryColumnType { Text, Link }

    public interface IHistoryFormContext
    {
        string Title { get; }
        Action OnStorageChanged { set; get; }

        List<object> GetItems();
        int GetColumnCount();
        string GetColumnTitle(int colNumber);
        string GetColumnBinding(int colNumber);
        HistoryColumnType GetColumnType(int colNumber);
        void RereadStorage();
    }

    public class HistoryFormContext<T> : IHistoryFormContext
    {
        protected StorageFolder<T> _Storage;

        public HistoryFormContext(string title, StorageFolder<T> storage)
        {
            Title = title;
            _Storage = storage;
            // The context assigns the folder's single StorageChanged delegate rather than adding
            // to it, so a later context built on the same folder replaces this one's notification.
            _Storage.StorageChanged = () => 
            {
                if (OnStorageChanged != null)
                { OnStorageChanged(); }
            };
        }

        public string Title { get; private set; }
        public Action OnStorageChanged { get; set; }

        public virtual int GetColumnCount()
        {
            return 1;
        }

        public virtual string GetColumnTitle(int colNumber)
        {
            return "Date & Time";
        }

        public virtual HistoryColumnType GetColumnType(int colNumber)
        {
            return HistoryColumnType.Text;
        }

        public virtual string GetColumnBinding(int colNumber)
        {
            return "DT";
        }

        /// <summary>
        /// The rows come from the storage newest first, as a new list, and each item is cast to
        /// object so the grid can bind through the non-generic interface.
        /// </summary>
        public List<object> GetItems()
        {
            return _Storage.GetItems().Select(i => (object)i).ToList();
        }

        /// <summary>
        /// Read replaces the stored items and then fires StorageChanged, which comes back here as
        /// OnStorageChanged.
        /// </summary>
        public virtual void RereadStorage()
        {
            _Storage.Read();
        }
    }
}
