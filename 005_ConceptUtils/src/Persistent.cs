namespace Concept.Utils
{
    /// <summary>
    /// Provides the a key/value mechanism to save values that should be persisted.
    /// 
    /// As a DataStoreNode, you may set any string as a child node.
    /// </summary>
    public class Persistent : DataStoreNode
    {
        /// <summary>
        /// The PersistenceService
        /// </summary>
        private InternalPersistent _internalPersistent;

        /// <summary>
        /// Creates a new Persistent object that saves to a XML file
        /// </summary>
        public Persistent(PersistenceService service, string name)
        {
            // The service supplies the InternalPersistent for this name. Every read and write
            // below is forwarded to it, so this object holds no data of its own.
            _internalPersistent = service.GetInternalPersistent(name);
        }

        /// <summary>
        /// The name of the persistent
        /// </summary>
        public string Name
        {
            get { return _internalPersistent.Name; }
        }

        /// <summary>
        /// Returns true if the item exists
        /// </summary>
        public override bool HasItem(string path)
        {
            return _internalPersistent.HasItem(path);
        }

        /// <summary>
        /// Delete a element or subelement from the DataStoreNode
        /// </summary>
        public override void DeleteItem(string path)
        {
            // The change goes straight to the backing store, which restarts its change timer.
            _internalPersistent.DeleteItem(path);
        }

        /// <summary>
        /// Clear all the items and sub-nodes from the Persistent
        /// </summary>
        public override void Clear()
        {
            // Clearing affects the whole backing store for this name.
            _internalPersistent.Clear();
        }

        /// <summary>
        /// Reads a string
        /// </summary>
        public override string ReadString(string path, string defaultValue, IMessageCollector messageCollector)
        {
            return _internalPersistent.ReadString(path, defaultValue, messageCollector);
        }

        /// <summary>
        /// Writes a string
        /// </summary>
        public override void WriteString(string path, string value)
        {
            _internalPersistent.WriteString(path, value);
        }

        /// <summary>
        /// Returns an object at the given path
        /// </summary>
        public override IDataStoreNode GetNode(string path, bool forceCreate)
        {
            return _internalPersistent.GetNode(path, forceCreate);
        }

        /// <summary>
        /// Returns a fully qualified path to this id
        /// </summary>
        public override string GetPath()
        {
            return _internalPersistent.GetPath();
        }
    }
}
