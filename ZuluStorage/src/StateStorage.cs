/*
 * Keeps one SavedState in memory and loads it from, or saves it to, an XML file at a fixed path.
 * Read swaps in the deserialized object only when the file exists. Write creates the directory and
 * serializes under the same lock. Both methods log failures instead of throwing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace ZuluStorage
{
    public class StateStorage
    {
        private SavedState _State;
        private readonly object _Lock = new object();
        private string _FilePath;
        protected ILog _Log = LogManager.GetLogger(typeof(SavedState));

        public StateStorage(string filePath)
        {
            _FilePath = filePath;

            _State = new SavedState();
        }

        /// <summary>
        /// The lock guards only the reference; callers change the returned object's fields without
        /// locking, and a later Write saves those changes.
        /// </summary>
        public SavedState State
        { get { lock (_Lock) { return _State; } } }

        public void Read()
        {
            try
            {
                if (File.Exists(_FilePath))
                {
                    var xmlSerializer = new XmlSerializer(typeof(SavedState));
                    using (StreamReader streamReader = new StreamReader(_FilePath))
                    {
                        lock (_Lock)
                        {
                            // Callers that keep an older State reference do not see the loaded
                            // values. A file that holds no state leaves the current one.
                            _State = xmlSerializer.Deserialize(streamReader) as SavedState ?? _State;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat("Error reading State: {0}", ex.Message);
            }
        }

        public async void Write()
        {
            try
            {
                // CreateDirectory does nothing when the directory already exists, so every Write
                // can call it.
                Directory.CreateDirectory(Path.GetDirectoryName(_FilePath));

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SavedState));

                using (StreamWriter file = new StreamWriter(_FilePath))
                {
                    // Serializing under the lock stops Read from swapping _State while the object
                    // is being written.
                    lock (_Lock)
                    {
                        xmlSerializer.Serialize(file, _State);
                    }

                    file.Flush();
                    file.Close();
                }
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat("Error writing State: {0}", ex.Message);
            }
        }
    }
}
