/*
 * Keeps one registry of InternalDataLoggers keyed by lowercased name, plus one background thread
 * that flushes every logger's buffer to disk every 100 ms. GetInternalDataLogger creates loggers
 * on demand and starts the thread on its first call. Save and Load copy each registered logger's
 * settings to and from the "DataLoggers" node of user preferences. Load only affects loggers that
 * already exist, so loggers must be requested before Load. The service object itself is the lock
 * around the registry and the flushes, and flush failures go to the Error event rather than
 * stopping the thread.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace Concept.Utils
{
    public class DataLoggingService
    {
        private const string DataLoggersEntry = "DataLoggers";


        /// <summary>
        /// Keys are lowercased names and values are InternalDataLogger instances.
        /// </summary>
        private Hashtable _dataLoggers;
        private string _logDirectory;
        private Thread _thread;
        /// <summary>
        /// Set only by Terminate; the loop checks it once per pass, so stopping takes up to one 100
        /// ms sleep plus one flush.
        /// </summary>
        private bool _terminating;

        public DataLoggingService(string logDirectory, bool forceCreateDirectory)
        {
            _dataLoggers = new Hashtable();
            _logDirectory = logDirectory;

            // Without this flag the directory must already exist when the first flush opens a
            // file; otherwise that flush throws and the exception reaches the Error event.
            if (forceCreateDirectory)
                Directory.CreateDirectory(logDirectory);
        }

        public DataLoggingService(string logDirectory)
        :this(logDirectory, false)
        {
        }

        public event ThreadExceptionEventHandler Error;


        public string LogDirectory
        {
            get { return _logDirectory; }
        }

        public IEnumerable DataLoggers
        {
            get { return _dataLoggers.Values; }
        }

        public bool HasDataLoggers
        {
            get { return _dataLoggers.Count > 0; }
        }

        public InternalDataLogger GetInternalDataLogger(string name, DataLoggerMode defaultMode)
        {
          return GetInternalDataLogger(name, defaultMode, null);
        }

        public InternalDataLogger GetInternalDataLogger(string name, DataLoggerMode defaultMode,  string logExtension)
        {
            lock (this)
                {
                    // Only the key is lowercased; the logger gets the name as given, so the file
                    // name keeps its case.
                    var lName = name.ToLower();
                    if (!_dataLoggers.ContainsKey(lName))
                        {
                            var logger = CreateInternalDataLogger(name, logExtension);
                            // The default mode applies only to a logger created by this call.
                            logger.Mode = defaultMode;
                            _dataLoggers.Add(lName, logger);
                        }

                    // Runs inside the lock, so concurrent first calls create only one thread.
                    EnsureThreadStarted();
                    return _dataLoggers[lName] as InternalDataLogger;
                }
        }

        private InternalDataLogger CreateInternalDataLogger(string name, string extension)
        {
            if (extension == null)
                return new InternalDataLogger(this, name);
            else 
                return new InternalDataLogger(this, name, extension);
        }

        public void Save()
        {
            var node = UserPreference.UserOptions.GetNode(DataLoggersEntry, true);
            WriteConfiguration(node);
        }

        public void Load()
        {
            // Passing false creates no node, so when nothing has been saved the loggers keep their
            // current modes.
            var node = UserPreference.UserOptions.GetNode(DataLoggersEntry, false);
            if (node != null)
                ReadConfiguration(node);
        }

        /// <summary>
        /// The order matters. The flag stops the loop, and Join waits for the current sleep and
        /// flush. What remains is then written under each logger's mode, and loggers are disabled
        /// so that the final flush closes each file.
        /// </summary>
        public void Terminate()
        {
            _terminating = true;

            // _thread is not cleared, so a later GetInternalDataLogger call does not start a new
            // flushing thread.
            if (_thread != null)
                _thread.Join();

            CloseAllDataLoggers();
        }

        private void OnError(Exception e)
        {
            // Handlers can run on the background thread, because the flush loop calls this.
            if (Error != null)
                Error(this, new ThreadExceptionEventArgs(e));
        }

        private void FlushAllDataLoggers()
        {
            lock (this)
                {
                    foreach (InternalDataLogger logger in _dataLoggers.Values)
                        {
                            // Catching per logger keeps one failing file from stopping the others
                            // or ending the thread.
                            try
                                {
                                    logger.Flush();
                                } catch (Exception e)
                                {
                                    OnError(e);
                                }
                        }
                }
        }

        private void CloseAllDataLoggers()
        {
            lock (this)
                {
                    FlushAllDataLoggers();
                    foreach (var logger in _dataLoggers.Values)
                        ((InternalDataLogger) logger).Mode = DataLoggerMode.Disabled;

                    // The buffers are already empty here, but Flush still closes a writer whose
                    // mode is Disabled, so this pass is what closes the files.
                    FlushAllDataLoggers();
                }
        }

        private void DataLoggingThread()
        {
            while (!_terminating)
                {
                    // Sleeping before each flush means text reaches disk about 100 ms after it is
                    // written.
                    Thread.Sleep(100);
                    FlushAllDataLoggers();
                }
        }

        private void EnsureThreadStarted()
        {
            if (_thread == null)
                {
                    _thread = new Thread(DataLoggingThread);
                    _thread.Name = "Concept.DataLoggingService Thread";
                    _thread.Priority = ThreadPriority.BelowNormal;
                    _thread.Start();
                }
        }

        private void ReadConfiguration(IDataStoreNode node)
        {
            foreach (InternalDataLogger logger in _dataLoggers.Values)
                {
                    var loggerNode = node.GetNode(logger.Name, false);
                    if (loggerNode != null)
                        logger.ReadConfigurationFrom(loggerNode, null, DataLoggerMode.Disabled);
                }
        }

        private void WriteConfiguration(IDataStoreNode node)
        {
            foreach (InternalDataLogger logger in _dataLoggers.Values)
                {
                    // Passing true creates a child node for each logger name that has none.
                    logger.WriteConfigurationTo(node.GetNode(logger.Name, true));
                }
        }

    }
}
