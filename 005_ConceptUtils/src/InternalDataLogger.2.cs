/*
 * Buffers log text in memory and moves it to a file when Flush runs, choosing the file name and
 * open mode from the logging mode. Write and WriteLine check Enabled and then append to a
 * StringBuilder under this object's lock; when TimeStamped is on, a timestamp is added at the
 * start of each line. Flush takes the buffered text, opens the file lazily and writes the text. It
 * closes the file when logging is disabled or the day changes in per-day mode. With Checksum on, a
 * running sum of written characters is saved in a sibling .csum file, and ChecksumCompute compares
 * that sum with one taken over the whole file.
 */
using System;
using System.IO;
using System.Text;

namespace Concept.Utils
{
    public class InternalDataLogger
    {
        public InternalDataLogger(DataLoggingService service, string name)
        {
            Name = name;
            _buffer = new StringBuilder();
            // Starting in the line-start state lets the very first write receive a timestamp.
            _startLine = true;
            _service = service;
            _logExtension = DefaultLogFileExtension;
        }

        public InternalDataLogger(DataLoggingService service, string name, string logExtension)
            : this(service, name)
        {
            // A null or empty extension keeps the default ".log".
            if (logExtension != null && logExtension != string.Empty)
            {
                _logExtension = logExtension;
            }
        }

        public string Name
        {
            get;
            private set;
        }
        
        public DataLoggerMode Mode
        {
            get;
            set;
        }

        public bool Configurable
        {
            get;
            set;
        }

        public bool TimeStamped
        {
            get;
            set;
        }

        public void Write(string text)
        {
            if (Enabled)
            {
                Write(text, false);
            }
        }

        public void Write(object o)
        {
            if (Enabled)
            {
                Write(o.ToString(), false);
            }
        }

        public void Write(string text, params object[] args)
        {
            if (Enabled)
            {
                Write(string.Format(text, args), false);
            }
        }

        public void WriteLine(string text)
        {
            if (Enabled)
            {
                Write(text, true);
            }
        }

        public void WriteLine(object o)
        {
            if (Enabled)
            {
                Write(o.ToString(), true);
            }
        }

        public void WriteLine(string text, params object[] args)
        {
            if (Enabled)
            {
                Write(string.Format(text, args), true);
            }
        }

        public void ReadConfigurationFrom(IDataStoreNode node, IMessageCollector messageCollector, DataLoggerMode defaultMode)
        {
            // The mode is stored by name and parsed case-insensitively, so "appendfile" also
            // matches AppendFile. A stored name that is not an enum member makes Enum.Parse throw
            // ArgumentException.
            Mode = (DataLoggerMode) Enum.Parse(typeof (DataLoggerMode), node.ReadString(ModeEntry, defaultMode.ToString(), messageCollector), true);
            Checksum = node.ReadBool(ChecksumEntry, false, messageCollector);
            TimeStamped = node.ReadBool(TimeStampedEntry, false, messageCollector);
        }

        public void WriteConfigurationTo(IDataStoreNode node)
        {
            node.WriteString(ModeEntry, Mode.ToString());
            node.WriteBool(ChecksumEntry, Checksum);
            node.WriteBool(TimeStampedEntry, TimeStamped);
        }

        public override string ToString()
        {
            return Name + " [" + ModeToDisplayString(Mode) + "]";
        }

        internal void Flush()
        {
            // Checking the length first avoids opening a file when nothing was written. Text added
            // between the two locks is still picked up by the second one.
            long count;
            lock (this)
            {
                count = _buffer.Length;
            }
            if (count > 0)
            {
                string bufferedText;
                lock (this)
                {
                    bufferedText = _buffer.ToString();
                    // Setting Length to 0 empties the builder and keeps it for reuse. Doing this
                    // under the same lock as the copy means no write can slip in between them.
                    _buffer.Length = 0;
                }
                // A file is opened only when none is open: on the first flush, and again after the
                // close below. Clearing _filename makes per-day mode compute a name for the
                // current date.
                if (_file == null)
                {
                    _filename = null; // force recalculation

                    bool truncated = false;
                    if (Mode == DataLoggerMode.RewriteFile)
                    {
                        // Only the first open in RewriteFile mode truncates the file. Later
                        // reopens by the same object append, so the log is cleared once per
                        // instance.
                        truncated = !_rewriteDone;
                        _file = truncated ? File.CreateText(Filename) : File.AppendText(Filename);
                        _rewriteDone = true;
                    }
                    else if (Mode == DataLoggerMode.FilePerDay)
                    {
                        _file = File.AppendText(Filename);
                    }
                    else
                    {
                        _file = File.AppendText(Filename);
                    }

                    if (Checksum)
                    {
                        // After a truncation the stored sum restarts at 0 and is written out.
                        // Otherwise _checksumDone is cleared, so the next read of
                        // ChecksumLastValue reloads the saved value from the .csum file.
                        _checksumDone = truncated;
                        if (truncated)
                        {
                            ChecksumLastValue = 0;
                        }
                    }
                }
                _file.Write(bufferedText);
                _file.Flush();
                if (Checksum)
                {
                    // The running sum grows by this chunk only; for example, a chunk "AB" adds 65
                    // + 66 = 131. The setter writes the new total to the .csum file on every
                    // flush.
                    ChecksumLastValue += ChecksumCalculate(bufferedText);
                }
            }

            // The file is closed after writing, so the last buffered text still lands in the old
            // file. Per-day mode compares only the day of the month: a name computed on day 14 is
            // closed once DateTime.Now.Day reads 15, and the next flush opens a file for the new
            // day.
            if (Mode == DataLoggerMode.Disabled || (Mode == DataLoggerMode.FilePerDay && _dayFileCreation != DateTime.Now.Day))
            {
                if (_file != null)
                {
                    _file.Close();
                    _file = null;
                }
            }
        }

        public bool Checksum
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true when the log file is missing or when the sum over its full content equals
        /// the stored total. On a mismatch it stores the new sum and returns false, so a second
        /// call with no change in between returns true.
        /// </summary>
        public bool ChecksumCompute()
        {
            if (Checksum)
            {
                // The service's lock keeps its thread from flushing meanwhile, and this logger's
                // lock holds writers back while the file is closed to be read.
                lock (_service)
                    lock (this)
                    {
                        if (File.Exists(Filename))
                        {
                            int newChecksum = ChecksumCalculate();
                            if (newChecksum != ChecksumLastValue)
                            {
                                ChecksumLastValue = newChecksum;
                                return false;
                            }
                            return true;
                        }
                        return true;
                    }
            }
            throw new NotSupportedException("Cannot compute Checksum on an unsecure log");
        }

        private int ChecksumCalculate()
        {
            int result = 0;

            // Reads _filename, which ChecksumCompute has just resolved through Filename.
            if (File.Exists(_filename))
            {
                var oldMode = Mode;

                // Flushing with the mode set to Disabled writes the pending text and closes the
                // writer, so the reader can open the file; that flush also adds the pending text
                // to the running total. The finally block restores the mode.
                if (_file != null)
                {
                    Mode = DataLoggerMode.Disabled;
                    Flush();
                }

                var stream = new StreamReader(_filename);
                try
                {
                    string content = stream.ReadToEnd();
                    result = ChecksumCalculate(content);
                }
                finally
                {
                    stream.Close();
                    Mode = oldMode;
                }
            }
            return result;
        }

        private int ChecksumCalculate(string buffer)
        {
            int sum = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                // Each UTF-16 char is cast to byte, so only its low 8 bits count: 'A' adds 65, and
                // U+0141 also adds 0x41 = 65.
                byte c = (byte) buffer[i];
                // ReSharper disable once RedundantCast
                sum += (int) c;
            }
            return sum;
        }

        private int ChecksumReadLastValue()
        {
            int result = 0;
            // The sum is kept beside the log with the extension swapped, so Trace.log pairs with
            // Trace.csum. A missing file gives 0.
            string checkSumFilename = Path.ChangeExtension(Filename, DefaultChecksumFileExtension);
            if (File.Exists(checkSumFilename))
            {
                var stream = new FileStream(checkSumFilename, FileMode.Open);
                var reader = new BinaryReader(stream);
                try
                {
                    result = reader.ReadInt32();
                }
                finally
                {
                    reader.Close();
                    stream.Close();
                }
            }
            if (!_checksumDone)
            {
                // Marking the value as loaded makes later reads of ChecksumLastValue use the
                // cached field instead of reopening the file.
                _checksumDone = true;
            }
            return result;
        }

        private void ChecksumWriteLastValue(int newChecksum)
        {
            if (!string.IsNullOrEmpty(_filename))
            {
                // FileMode.Create replaces any earlier content, so the file holds a single 4-byte
                // integer. Nothing is written while no file name has been resolved.
                var stream = new FileStream(Path.ChangeExtension(_filename, DefaultChecksumFileExtension), FileMode.Create);
                var writer = new BinaryWriter(stream);
                try
                {
                    writer.Write(newChecksum);
                }
                finally
                {
                    writer.Close();
                    stream.Close();
                }
            }
        }

        private int ChecksumLastValue
        {
            get
            {
                // The first read after a reset loads the value from disk. The setter writes to
                // disk before caching, so the file and the field agree after each assignment.
                if (!_checksumDone)
                {
                    _checksumLastValue = ChecksumReadLastValue();
                }
                return _checksumLastValue;
            }
            set
            {
                ChecksumWriteLastValue(value);
                _checksumLastValue = value;
            }
        }

        private bool Enabled
        {
            // Under the lock, so a write waits while ChecksumCompute disables the logger for a
            // moment.
            get { lock (this) return Mode != DataLoggerMode.Disabled; }
        }

        private void Write(string text, bool newLine)
        {
            lock (this)
            {
                // Only text at the start of a line gets the "yyyy-MM-dd HH:mm:ss.fff, " prefix. A
                // Write without a newline leaves _startLine false, so the next fragment continues
                // the same line without a stamp.
                if (_startLine && TimeStamped)
                {
                    _buffer.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff, "));
                }
                if (newLine)
                {
                    _buffer.AppendLine(text);
                }
                else
                {
                    _buffer.Append(text);
                }
                _startLine = newLine;
            }
        }

        private string DataLoggerFileName(bool includeDateInFileName, DateTime date)
        {
            // Builds LogDirectory/Name, then, for per-day files, "_" and the date, then the
            // extension. Trace becomes Trace_yyyy_MM_dd.log, with month and day zero-padded to two
            // digits.
            string result = Path.Combine(_service.LogDirectory, Name);
            if (includeDateInFileName)
            {
                result += DayDateSeparator + DayString(date);
            }
            result += _logExtension;
            return result;
        }

        private string DayString(DateTime date)
        {
            return string.Format("{0:D4}{1}{2:D2}{3}{4:D2}", date.Year, DayDateSeparator, date.Month, DayDateSeparator, date.Day);
        }

        private string Filename
        {
            get
            {
                // The name stays cached until Flush clears it. Per-day mode records the day of the
                // month used, which Flush later compares with the clock.
                if (_filename == null)
                {
                    var currentTime = DateTime.Now;

                    if (Mode == DataLoggerMode.RewriteFile)
                    {
                        _filename = DataLoggerFileName(false, currentTime);
                    }
                    else if (Mode == DataLoggerMode.FilePerDay)
                    {
                        _dayFileCreation = currentTime.Day;
                        _filename = DataLoggerFileName(true, currentTime);
                    }
                    else
                    {
                        _filename = DataLoggerFileName(false, currentTime);
                    }
                }

                return _filename;
            }
        }

        private string ModeToDisplayString(DataLoggerMode mode)
        {
            switch (mode)
            {
                case DataLoggerMode.AppendFile:
                    return Intl.Text("Concept.Utils.DataLoggerConfiguration.comboBoxMode.Items1", "Append");
                case DataLoggerMode.Disabled:
                    return Intl.Text("Concept.Utils.DataLoggerConfiguration.comboBoxMode.Items0", "Disabled");
                case DataLoggerMode.FilePerDay:
                    return Intl.Text("Concept.Utils.DataLoggerConfiguration.comboBoxMode.Items3", "Append 1 file per day");
                case DataLoggerMode.RewriteFile:
                    return Intl.Text("Concept.Utils.DataLoggerConfiguration.comboBoxMode.Items2", "Overwrite");
                default:
                    // A value outside the four handled modes shows a placeholder instead of
                    // throwing.
                    return "????????????";
            }
        }

        public const string DefaultLogFileExtension = ".log";
        public const string DefaultChecksumFileExtension = ".csum";
        public const string DayDateSeparator = "_";
        private const string ModeEntry = "Mode";
        private const string ChecksumEntry = "Checksum";
        private const string TimeStampedEntry = "TimeStamped";
        private int _checksumLastValue;
        /// <summary>
        /// False means _checksumLastValue has not yet been loaded from the .csum file.
        /// </summary>
        private bool _checksumDone;
        /// <summary>
        /// Set after the first RewriteFile open and never cleared, which limits truncation to once
        /// per instance.
        /// </summary>
        private bool _rewriteDone;
        private string _filename;
        private DataLoggingService _service;
        private int _dayFileCreation;
        private StringBuilder _buffer;
        private StreamWriter _file;
        private bool _startLine;
        private string _logExtension;
    }
}
