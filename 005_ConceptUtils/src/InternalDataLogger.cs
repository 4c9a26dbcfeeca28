/*
 * Buffers text for one named log in memory; the service thread calls Flush to move it into a file
 * in the service's log directory, and Flush opens that file on first use. Mode decides how the
 * file is named and opened. RewriteFile empties the file once per session, FilePerDay adds the
 * date and closes at a day change, and Disabled closes the file. With Checksum on, a running byte
 * sum of everything written is kept in a ".csum" file beside the log, and ChecksumCompute rereads
 * the whole log to compare against it. The lock on this object guards the buffer and mode checks,
 * and ChecksumCompute also takes the service lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;


namespace Concept.Utils
{
    public class InternalDataLogger
    {
        public const string DefaultLogFileExtension = ".log";
        public const string DefaultChecksumFileExtension = ".csum";
        public const string DayDateSeparator = "_";

        private const string ModeEntry = "Mode";
        private const string ChecksumEntry = "Checksum";
        private const string TimeStampedEntry = "TimeStamped";

        /// <summary>
        /// Running byte sum of the log file. The ChecksumLastValue getter reloads it from the .csum
        /// file whenever _checksumDone is false.
        /// </summary>
        private int _checksumLastValue;
        /// <summary>
        /// False means the cached sum must be reread from disk. It is reset each time Flush opens a
        /// file.
        /// </summary>
        private bool _checksumDone;
        /// <summary>
        /// True once RewriteFile has emptied the file in this session; later openings append.
        /// </summary>
        private bool _rewritten;
        /// <summary>
        /// Null means Filename derives the name again. Flush clears it before each opening so
        /// FilePerDay picks up the current date.
        /// </summary>
        private string _filename;
        private DataLoggingService _service;
        /// <summary>
        /// Day of month of the open FilePerDay file. Only the day number is compared, not the month
        /// or year.
        /// </summary>
        private int _dayFileCreation;
        private readonly StringBuilder _buffer;
        private StreamWriter _file;
        /// <summary>
        /// True when the next text begins a new line, which is where a timestamp is inserted.
        /// </summary>
        private bool _startLine;
        private string _logExtension;

        public InternalDataLogger(DataLoggingService service, string name)
        {
            Name = name;
            _buffer = new StringBuilder();
            _startLine = true;
            _service = service;
            _logExtension = DefaultLogFileExtension;
        }

        public InternalDataLogger(DataLoggingService service, string name, string logExtension) :
        this(service, name)
        {
            // A null or empty extension keeps ".log".
            if (logExtension != null && logExtension != string.Empty)
                _logExtension = logExtension;
        }

        public string Name { get; private set; }

        public DataLoggerMode Mode { get; set; }

        public bool Configurable { get; set; }

        public bool TimeStamped { get; set; }

        public bool Checksum { get; set; }

        /// <summary>
        /// Compute the checksum of generated file. Compares it with the previous value 
        /// stored for this file. If rewriting occurs, then return false.
        /// </summary>
        /// <returns>Return true is nothing has changed</returns>
        /// <exception cref="NotSupportedException">Cannot compute Checksum on an unsecure log</exception>
        /// This exception will be thrown only if Checksum has not been activated at start up
        public bool ChecksumCompute()
        {
            if (Checksum)
                {
                    // The service's lock keeps its thread from flushing meanwhile, and this
                    // logger's lock holds writers back while the file is closed to be read.
                    lock (_service)
                        lock (this)
                            {
                                // A log that does not exist yet counts as unchanged and returns
                                // true.
                                if (File.Exists(Filename))
                                    {
                                        var calc = ChecksumCalculate();
                                        if (calc != ChecksumLastValue)
                                            {
                                                ChecksumLastValue = calc;
                                                return false;
                                            }
                                        else
                                            return true;
                                    }
                                else
                                    return true;
                            }
                }
            throw new NotSupportedException("Cannot compute Checksum on an unsecure log");
        }

        public void Write(string text)
        {
            if (Enabled)
                Write(text, false);
        }

        public void Write(object o)
        {
            if (Enabled)
                Write(o.ToString(), false);
        }

        public void Write(string text, params object[] args)
        {
            // Formatting runs only when enabled, so a disabled logger skips the string.Format
            // cost.
            if (Enabled)
                Write(string.Format(text, args), false);
        }

        public void WriteLine(string text)
        {
            if (Enabled)
                Write(text, true);
        }

        public void WriteLine(object o)
        {
            // o.ToString() is called directly, so a null object throws.
            if (Enabled)
                Write(o.ToString(), true);
        }

        public void WriteLine(string text, params object[] args)
        {
            if (Enabled)
                Write(string.Format(text, args), true);
        }

        public void ReadConfigurationFrom(IDataStoreNode node, IMessageCollector messageCollector, DataLoggerMode defaultMode)
        {
            // Parsing ignores case; a stored value that names no mode makes Enum.Parse throw
            // ArgumentException.
            Mode = (DataLoggerMode) Enum.Parse(typeof(DataLoggerMode), node.ReadString(ModeEntry, defaultMode.ToString(), messageCollector), true);
            // Missing Checksum and TimeStamped entries read as false.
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
            // Shows the name and the mode's translated label, for example "Trace [Append]" with
            // default texts.
            return Name + " [" + ModeToDisplayString(Mode) + "]";
        }


        #region internal methods

        internal void Flush()
        {
            long bufferLength;
            // Only the length is read under the lock; disk work happens outside it, so writers are
            // not blocked while the file is written.
            lock (this)
                {
                    bufferLength = _buffer.Length;
                }

            if (bufferLength > 0)
                {
                    string newBuffer;
                    lock (this)
                        {
                            // Copying and clearing in one locked step means text added after the
                            // length check is still taken, and none is lost between copy and
                            // clear.
                            newBuffer = _buffer.ToString();
                            _buffer.Length = 0;
                        }

                    if (_file == null)
                        {
                            // Cleared so Filename recomputes the name from the current mode and
                            // date.
                            _filename = null;

                            // RewriteFile empties the file once per session, when it is first
                            // opened, and restarts the checksum there. Otherwise the file is appended.
                            if (Mode == DataLoggerMode.RewriteFile && !_rewritten)
                                {
                                    // CreateText truncates an existing file; _rewritten stops
                                    // later reopenings in the same session from truncating again.
                                    _file = File.CreateText(Filename);
                                    _rewritten = true;
                                    // Setting the property also writes 0 to the .csum file, so the
                                    // stored sum restarts with the emptied file.
                                    if (Checksum)
                                        ChecksumLastValue = 0;
                                }
                            else if (Mode == DataLoggerMode.FilePerDay)
                                _file = File.AppendText(Filename);
                            else
                                _file = File.AppendText(Filename);

                            // Forces the next read of ChecksumLastValue to load the .csum that
                            // belongs to the file just opened.
                            if (Checksum)
                                _checksumDone = false;
                        }

                    _file.Write(newBuffer);
                    // Flushed at every pass so a reader of the file sees all text written so far.
                    _file.Flush();

                    // Adds to the stored sum and writes it through. Example: stored 100, new text
                    // "AB" (65 + 66 = 131), so 231 is stored.
                    if (Checksum)
                        ChecksumLastValue += ChecksumCalculate(newBuffer);
                }

            // Checked even when nothing was written. A Disabled logger closes its file, and a
            // FilePerDay logger closes it once the day changes. The buffered text is written
            // first, so text written just before midnight goes to the previous day's file.
            if (Mode == DataLoggerMode.Disabled || 
            (Mode == DataLoggerMode.FilePerDay && _dayFileCreation != DateTime.Now.Day))
                {
                    if (_file != null)
                        {
                            _file.Close();
                            _file = null;
                        }
                }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns 0 when no file exists; uses _filename as cached and does not derive it.
        /// </summary>
        private int ChecksumCalculate()
        {
            var checksum = 0;

            if (File.Exists(_filename))
                {
                    var lastMode = Mode;
                    if (_file != null)
                        {
                            // Disabling and flushing writes any pending buffer and closes the
                            // writer, so the reader sees all data and the file is not held open.
                            // The finally block restores the mode; ChecksumCompute holds the locks
                            // that keep writers and the service thread out meanwhile.
                            Mode = DataLoggerMode.Disabled;
                            // Flush is entered again under locks this thread already holds.
                            // Monitor locks are reentrant, so this does not block.
                            Flush();
                        }

                    var sr = new StreamReader(_filename);
                    try
                        {
                            var buffer = sr.ReadToEnd();
                            checksum = ChecksumCalculate(buffer);
                        } finally
                    {
                        sr.Close();
                        // The writer stays closed. The next Flush reopens the file, and in
                        // RewriteFile mode that reopening appends because _rewritten is already
                        // true.
                        Mode = lastMode;
                    }
                }

            return checksum;
        }

        private int ChecksumCalculate(string buffer)
        {
            var checksum = 0;
            // Sums the low 8 bits of each character, since the byte cast drops the rest in the
            // default unchecked context. The total wraps on int overflow. Example: "AB" gives 65 +
            // 66 = 131.
            for (var i = 0; i < buffer.Length; i++)
                {
                    // ReSharper disable once RedundantCast
                    var c = (byte) buffer[i];
                    checksum += c;
                }

            return checksum;
        }

        private int ChecksumReadLastValue()
        {
            var fc = 0;
            // The .csum file sits beside the log with the same base name. Example: "Trace.log"
            // pairs with "Trace.csum".
            var csumFilename = Path.ChangeExtension(Filename, DefaultChecksumFileExtension);

            if (File.Exists(csumFilename))
                {
                    var fs = new FileStream(csumFilename, FileMode.Open);
                    var br = new BinaryReader(fs);
                    try
                        {
                            // Reads one 4-byte integer, the same layout ChecksumWriteLastValue
                            // writes. A missing .csum file yields 0.
                            fc = br.ReadInt32();
                        } finally
                    {
                        br.Close();
                        fs.Close();
                    }
                }
            // Marks the cache valid so the getter does not read the file again until Flush reopens
            // the log.
            if (!_checksumDone)
                _checksumDone = true;
            return fc;
        }

        private void ChecksumWriteLastValue(int newChecksum)
        {
            // When no file name has been derived yet, the value is only cached in memory and not
            // stored.
            if (!string.IsNullOrEmpty(_filename))
                {
                    // FileMode.Create replaces the previous stored value.
                    var fs = new FileStream(Path.ChangeExtension(_filename, DefaultChecksumFileExtension), FileMode.Create);
                    var bw = new BinaryWriter(fs);
                    try
                        {
                            bw.Write(newChecksum);
                        } finally
                    {
                        bw.Close();
                        fs.Close();
                    }
                }
        }

        /// <summary>
        /// Every set writes to disk, so each flush with Checksum on also rewrites the .csum file.
        /// </summary>
        private int ChecksumLastValue
        {
            get
                {
                    if (!_checksumDone)
                        _checksumLastValue = ChecksumReadLastValue();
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
                    // A timestamp in local time with milliseconds, followed by ", ", is added only
                    // at the start of a line. Consecutive Write calls without a newline continue
                    // the line unstamped.
                    if (_startLine && TimeStamped)
                        _buffer.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff, "));

                    if (newLine)
                        _buffer.AppendLine(text);
                    else
                        _buffer.Append(text);

                    // After WriteLine the next text starts a line; after Write it continues the
                    // current one.
                    _startLine = newLine;
                }
        }

        private string DataLoggerFileName(bool includeDateInFileName, DateTime date)
        {
            // Builds directory/Name[_yyyy_MM_dd]/extension. Example: Name "Trace" in FilePerDay
            // mode gives "Trace_" plus the zero-padded date, then ".log".
            var newFileName = Path.Combine(_service.LogDirectory, Name);
            if (includeDateInFileName)
                newFileName += DayDateSeparator + DayString(date);
            newFileName += _logExtension;
            return newFileName;
        }

        private string DayString(DateTime date)
        {
            return string.Format("{0:D4}" + DayDateSeparator + "{1:D2}" + DayDateSeparator + "{2:D2}", date.Year, date.Month, date.Day);
        }

        private string Filename
        {
            get
                {
                    // Cached until Flush clears it before opening a file.
                    if (_filename == null)
                        {
                            var date = DateTime.Now; // current date by default
                            // RewriteFile and every other mode except FilePerDay share the same
                            // undated name, so switching between them keeps writing to one file.
                            if (Mode == DataLoggerMode.RewriteFile)
                                _filename = DataLoggerFileName(false, date);
                            else
                                if (Mode == DataLoggerMode.FilePerDay)
                                    {
                                        // Recorded here so Flush can detect the day change and
                                        // close the file.
                                        _dayFileCreation = date.Day;
                                        _filename = DataLoggerFileName(true, date);
                                    } else
                            {
                                _filename = DataLoggerFileName(false, date);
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
                        return Intl.Text(
                          "Concept.Utils.DataLoggerConfiguration.comboBoxMode.Items1", "Append"
                        );
                    case DataLoggerMode.Disabled:
                        return Intl.Text(
                          "Concept.Utils.DataLoggerConfiguration.comboBoxMode.Items0", "Disabled"
                        );
                    case DataLoggerMode.FilePerDay:
                        return Intl.Text(
                          "Concept.Utils.DataLoggerConfiguration.comboBoxMode.Items3",
                          "Append 1 file per day"
                        );
                    case DataLoggerMode.RewriteFile:
                        return Intl.Text(
                          "Concept.Utils.DataLoggerConfiguration.comboBoxMode.Items2", "Overwrite"
                        );
                    default:
                        // Any value outside the four known modes shows a placeholder.
                        return "????????????";
                }
        }

        #endregion
    }
}
