/*
 * Gives callers a named log that forwards every property and write to a shared InternalDataLogger,
 * which DataLoggingService supplies for that name. All constructors end in the four-argument one,
 * which asks the service for the logger. Two overloads then set Configurable on the shared
 * instance. Text passed to WriteLine is only buffered here; the service's background thread writes
 * it to disk later.
 */
using System;

namespace Concept.Utils
{
    public class DataLogger
         {
            /// <summary>
            /// Shared, not owned: the service returns one instance for all names equal ignoring
            /// case, so two DataLogger objects named "Trace" and "trace" change the same Mode,
            /// Checksum and TimeStamped.
            /// </summary>
            private InternalDataLogger _internalDataLogger;

            public DataLogger(DataLoggingService service, string name, DataLoggerMode defaultMode, string logExtension)
            {
                // When a logger with this name already exists, defaultMode and logExtension are
                // ignored and the existing instance is returned unchanged.
                _internalDataLogger = service.GetInternalDataLogger(name, defaultMode, logExtension);
            }

            public DataLogger(DataLoggingService service, string name, DataLoggerMode defaultMode)
        :this(service, name, defaultMode, null)
            {
            }

            public DataLogger(DataLoggingService service, string name, DataLoggerMode defaultMode, bool configurable) :
            this(service, name, defaultMode)
            {
                // Set after the chained constructor, and on the shared instance, so it replaces
                // any value another wrapper of the same name set.
                _internalDataLogger.Configurable = configurable;
            }

            /// <summary>
            /// With Disabled as the default, writes are dropped until Mode is set or a loaded
            /// configuration enables the logger.
            /// </summary>
            public DataLogger(DataLoggingService service, string name)
                : this(service, name, DataLoggerMode.Disabled)
            {
            }

            public DataLogger(DataLoggingService service, string name, DataLoggerMode defaultMode, string logExtension, bool configurable)
            : this(service, name, defaultMode, logExtension)
            {
                _internalDataLogger.Configurable = configurable;
            }

            public DataLogger(DataLoggingService service, string name, string logExtension) :
            this(service, name, DataLoggerMode.Disabled, logExtension)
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
    /// Compute the checksum of generated file.
    /// </summary>
    /// <exception cref="NotSupportedException">Cannot compute Checksum on an unsecure log</exception>
    /// This exception will be thrown only if Checksum has not been activated at start up
            public bool ChecksumCompute()
            {
                // Returns false when the file's byte sum differs from the stored one, and stores
                // the new sum, so a second call with no writes in between returns true.
                return _internalDataLogger.ChecksumCompute();
            }

            public virtual void WriteLine(string text)
            {
                _internalDataLogger.WriteLine(text);
            }

            public virtual void WriteLine(string text, params object[] args)
            {
                _internalDataLogger.WriteLine(text, args);
            }
        }
}
