/*
 * Gives callers a thin handle on a logger supplied by a DataLoggingService. Each constructor asks
 * the service for the underlying InternalDataLogger by name, default mode and extension, and every
 * property and write call is forwarded to it. The handle keeps no state of its own beyond that one
 * reference.
 */
namespace Concept.Utils
{
    public class DataLogger
    {
        public DataLogger(DataLoggingService service, string name, DataLoggerMode defaultMode, string logExtension)
        {
            // Overloads that omit the extension pass null, and those that omit the mode pass
            // Disabled, so all of them end up in this single call to the service.
            _internalDataLogger = service.GetInternalDataLogger(name, defaultMode, logExtension);
        }

        public DataLogger(DataLoggingService service, string name, DataLoggerMode defaultMode)
            : this(service, name, defaultMode, null)
        {
        }

        public DataLogger(DataLoggingService service, string name, DataLoggerMode defaultMode, bool configurable)
            : this(service, name, defaultMode)
        {
            // Configurable is applied after the service has returned the logger, so it is set on
            // whatever instance the service hands back.
            _internalDataLogger.Configurable = configurable;
        }

        public DataLogger(DataLoggingService service, string name)
            : this(service, name, DataLoggerMode.Disabled)
        {
        }

        public DataLogger(DataLoggingService service, string name, DataLoggerMode defaultMode, string logExtension, bool configurable)
            : this(service, name, defaultMode, logExtension)
        {
            _internalDataLogger.Configurable = configurable;
        }

        public DataLogger(DataLoggingService service, string name, string logExtension)
            : this(service, name, DataLoggerMode.Disabled, logExtension)
        {
        }

        public string Name
        {
            get { return _internalDataLogger.Name; }
        }

        public DataLoggerMode Mode
        {
            get { return _internalDataLogger.Mode; }
            set { _internalDataLogger.Mode = value; }
        }

        public bool Checksum
        {
            get { return _internalDataLogger.Checksum; }
            set { _internalDataLogger.Checksum = value; }
        }

        public bool TimeStamped
        {
            get { return _internalDataLogger.TimeStamped; }
            set { _internalDataLogger.TimeStamped = value; }
        }

        /// <summary>
        /// Throws NotSupportedException unless Checksum is on. See
        /// InternalDataLogger.ChecksumCompute for how the result is reached.
        /// </summary>
        public bool ChecksumCompute()
        {
            return _internalDataLogger.ChecksumCompute();
        }

        public virtual void WriteLine(string text)
        {
            _internalDataLogger.WriteLine(text);
        }

        /// <summary>
        /// The internal logger runs string.Format only when it is enabled, so a disabled logger
        /// does no formatting work.
        /// </summary>
        public virtual void WriteLine(string text, params object[] args)
        {
            _internalDataLogger.WriteLine(text, args);
        }

        private InternalDataLogger _internalDataLogger;
    }
}
