/*
 * Keeps named XML data stores in memory and saves them to files named after them in one directory.
 * PersistenceService loads each store on first request, shares it under a lowercased name, and
 * starts a background thread that every 100 ms saves stores that changed once their timers allow
 * it. Terminate stops that thread and saves every changed store at once. Persistent wraps a shared
 * store so callers work through the data store node interface.
 */
namespace Concept.Utils
{
    using System.Collections;
    using System.IO;
    using System.Security.Cryptography;
    using System.Threading;

    /// <summary>
    /// One named store that tracks when it may be saved: OnChange restarts a short change timer and
    /// SaveToFile restarts a longer inter-save timer, so writes are batched.
    /// </summary>
    public class InternalPersistent: XmlDataStore
    {
        private const int ChangeSaveDelay = 1000;
        private const int InterSaveDelay = 30000;

        private string _name;
        private DownTimer _lastSaveDownTimer;
        private DownTimer _lastChangeDownTimer;

        public InternalPersistent(string name)
        {
            _name = name;
            _lastSaveDownTimer = new DownTimer();
            _lastChangeDownTimer = new DownTimer();
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Declared with new, not override: Changed is cleared and the inter-save timer restarted
        /// only when called through an InternalPersistent reference, as PersistenceService does.
        /// Changed is cleared before the write.
        /// </summary>
        public new void SaveToFile(string fileName)
        {
            Changed = false;
            base.SaveToFile(fileName);
            _lastSaveDownTimer.Time = InterSaveDelay;
        }

        /// <summary>
        /// True only once both DownTimers report Elapsed, after ChangeSaveDelay since the latest
        /// change and InterSaveDelay since the latest save; a store changed continually is
        /// therefore not saved by the delayed pass until changes pause.
        /// </summary>
        public bool ShouldSave
        {
            get
            {
                return _lastSaveDownTimer.Elapsed && _lastChangeDownTimer.Elapsed;
            }
        }

        protected override void OnChange()
        {
            base.OnChange();
            _lastChangeDownTimer.Time = ChangeSaveDelay;
        }
    }

    // Persistence service -------------------------------------------------------

    public class PersistenceService
    {
        private const string PersistentFileExtension = ".persist";

        /// <summary>
        /// Maps lowercased names to InternalPersistent; both GetInternalPersistent and the save
        /// pass lock this instance around it.
        /// </summary>
        private Hashtable _persistents;
        private string _persistenceDirectory;
        private Thread _thread;
        private bool _terminating;

        public PersistenceService(string persistenceDirectory, bool forceCreateDirectory)
        {
            _persistents = new Hashtable();
            _persistenceDirectory = persistenceDirectory;

            if(forceCreateDirectory)
            {
                Directory.CreateDirectory(persistenceDirectory);
            }
        }

        public PersistenceService(string persistenceDirectory)
            : this(persistenceDirectory, false)
        {}

        /// <summary>
        /// Names differing only in case share one instance, whose Name, and so its file name, comes
        /// from the first name used.
        /// </summary>
        public InternalPersistent GetInternalPersistent(string name)
        {
            lock (this)
            {
                string key = name.ToLower();

                if(!_persistents.ContainsKey(key))
                {
                    _persistents.Add(key, LoadPersistent(name));
                }

                return _persistents[key] as InternalPersistent;
            }
        }

        /// <summary>
        /// Sets the flag, waits for the background loop to finish its current pass, then saves
        /// every changed store regardless of timers.
        /// </summary>
        public void Terminate()
        {
            _terminating = true;
            if (_thread != null)
            {
                _thread.Join();
            }
            SaveAllChangedPersistents(false);
        }

        public string PersistenceDirectory
        {
            get { return _persistenceDirectory; }
        }

        // Private section ---------------------

        private void SaveAllChangedPersistents(bool delayed)
        {
            lock (this)
            {
                foreach (InternalPersistent persistent in _persistents.Values)
                {
                    if (persistent.Changed)
                    {
                        // delayed true is the background pass and honours ShouldSave; false saves
                        // every changed store immediately.
                        if (persistent.ShouldSave || !delayed)
                        {
                            persistent.SaveToFile(PersistentFileName(persistent.Name));
                        }
                    }
                }
            }
        }

        private void PersistenceThread()
        {
            while (!_terminating)
            {
                Thread.Sleep(100);
                SaveAllChangedPersistents(true);
            }
        }

        private void EnsureThreadStarted()
        {
            if(_thread == null)
            {
                // Started on the first load rather than in the constructor, so a service that
                // never loads a store runs no thread.
                _thread = new Thread(PersistenceThread);
                _thread.Name = "Concept.PersistenceService Thread";
                _thread.Start();
            }
        }

        private string PersistentFileName(string persistentName)
        {
            return Path.Combine(_persistenceDirectory, persistentName + PersistentFileExtension);
        }

        private InternalPersistent LoadPersistent(string name)
        {
            EnsureThreadStarted();
            InternalPersistent persistent = new InternalPersistent(name);
            var fileName = PersistentFileName(name);
            if (File.Exists(fileName))
            {
                try
                {
                    persistent.LoadFromFile(fileName);
                    // Reset after loading so the loaded content is not written straight back; a
                    // file that throws while loading leaves an emptied store instead of an
                    // exception.
                    persistent.Changed = false;
                }
                catch
                {
                    persistent.Clear();
                }
            }

            return persistent;
        }
    }

    /// <summary>
    /// Every operation forwards to the InternalPersistent shared through the service, so several
    /// Persistent objects with the same name see and change the same data.
    /// </summary>
    public class Persistent: DataStoreNode
    {
        private InternalPersistent _internalPersistent;

        public Persistent(PersistenceService service, string name)
        {
            _internalPersistent
                = service.GetInternalPersistent(name);
        }

        public string Name
        {
            get { return _internalPersistent.Name; }
        }

        public override bool HasItem(string path)
        {
            return _internalPersistent.HasItem(path);
        }

        public override void DeleteItem(string path)
        {
            _internalPersistent.DeleteItem(path);
        }

        public override void Clear()
        {
            _internalPersistent.Clear();
        }

        public override string ReadString
            (string path, string defaultValue, IMessageCollector messageCollector)
        {
            return _internalPersistent.ReadString(path, defaultValue, messageCollector);
        }

        public override void WriteString(string path, string value)
        {
            _internalPersistent.WriteString(path, value);
        }

        public override IDataStoreNode GetNode(string path, bool forceCreate)
        {
            return _internalPersistent.GetNode(path, forceCreate);
        }

        public override string GetPath()
        {
            return _internalPersistent.GetPath();
        }
    }
}
