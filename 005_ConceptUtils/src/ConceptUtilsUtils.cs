/*
 * Holds static helpers shared across the library: the per-user application data folder and error
 * log, enum display text read from attributes, reflection type tests, directory creation, a
 * per-object working-directory table, and the string round-trip used when saving and loading
 * property values. The static constructor first sets the application name and data path, then
 * creates the empty converter list, so ToString and FromString can fall back to converters added
 * through AddStringConverter. ToString and FromString switch on the underlying type's full name,
 * and TimeSpan values go through ConvertTimeSpanToString and ConvertStringToTimeSpan, whose unit
 * text reads back to the same value. Diagnostics leave through the DiagnosticMessageCreated event,
 * and load warnings go to a caller-supplied IMessageCollector. All of this state sits in static
 * fields shared by every caller.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Concept.Utils
{
    /// <summary>
    /// Generic Utility routines
    /// </summary>
    static public class ConceptUtilsUtils
    {
        /// <summary>
        /// The folder name used to get the application data (Hmi initial is preferred)
        /// </summary>
        internal const string ProductName = "Concept Hmi";

        /// <summary>
        /// Backing value for ApplicationDataPath; the static constructor sets it from the entry
        /// assembly, or to an empty string when there is none.
        /// </summary>
        private static string _applicationFolderPath;
        /// <summary>
        /// Set to true by the first read of ApplicationDataPath; from then on the setter throws, so
        /// every later reader sees the same folder.
        /// </summary>
        private static bool _applicationNameFreezed;

        /// <summary>
        /// Extension of files in this library's format, including the leading dot so it can be
        /// passed straight to Path.ChangeExtension or compared with Path.GetExtension.
        /// </summary>
        public const string ConceptFileExtension = ".cxml";
        /// <summary>
        /// Filter in the "description|pattern" form that file open and save dialogs expect,
        /// matching ConceptFileExtension.
        /// </summary>
        public const string ConceptFileFilter = "Concept File (*.cxml)|*.cxml";

        public const string DefaultSubject = "";

        /// <summary>
        /// Text that editors show for a null value and read back as null (a binding's
        /// TargetNullValue). Empty by default, so clearing a nullable field gives null.
        /// </summary>
        public static string CurrentNullableValue { get; set; } = string.Empty;

        /// <summary>
        /// Created on first read of DefaultSubjects and then reused, so every caller gets the same
        /// list instance.
        /// </summary>
        private static List<string> _defaultSubjects;

        /// <summary>
        /// Contains a collection of all our ConceptStringConverter
        /// </summary>
        static List<ConceptStringConverter> _converters;

        #region TimeSpan Constants
        /// <summary>
        /// Text written for TimeSpan.MaxValue and matched without regard to case when parsing.
        /// </summary>
        private const string Infinite = "Infinite";
        /// <summary>
        /// Text written for TimeSpan.Zero, because the unit loop in ConvertTimeSpanToString would
        /// otherwise produce an empty string for it.
        /// </summary>
        private const string Zero = "0s";
        private const string DaySymbol = "d";
        private const string HourSymbol = "h";
        private const string MinuteSymbol = "m";
        private const string SecondSymbol = "s";
        private const string MsSymbol = "ms";
        private const string UsSymbol = "us";
        private const string NsSymbol = "ns";
        /// <summary>
        /// A TimeSpan tick is 100 ns, so one microsecond is 10 ticks.
        /// </summary>
        private const int TicksPerMicrosecond = 10;
        /// <summary>
        /// Divisor that turns a nanosecond count into ticks: 100 ns gives 1 tick, and any remainder
        /// below 100 ns is dropped by integer division.
        /// </summary>
        private const int TicksInNanoseconds = 100;
        #endregion // TimeSpan constants.

        /// <summary>
        /// A dictionary containing for each object (key) and its working directory.
        /// </summary>
        static private Dictionary<object, string> _workingDirectories;

        public static ConceptWeakEventSource ApplicationAssembliesCollectionChanged = new ConceptWeakEventSource();

        /// <summary>
        /// Initializes the ConceptUtilsUtils class.
        /// </summary>
        static ConceptUtilsUtils()
        {
            // Must run first, because it fills ApplicationName and ApplicationDataPath through the
            // setter before anything reads the path and freezes it.
            InitializeApplicationDataPath();
            // Creates the converter list here, so AddStringConverter and StringConverterOf never
            // see a null list.
            InitializeConverters();
            ConceptLicenseUtils.CheckApplicationStartUp();
        }

        /// <summary>
        /// The enum's hidden value__ field is a special name and is excluded. A field whose name
        /// attribute text is empty is also hidden, while a field with no attribute still shows its
        /// own name.
        /// </summary>
        public static bool IsEnumDisplayableField(FieldInfo field)
        {
            return !field.IsSpecialName && GetEnumNameAttributeText(field) != "";
        }

        /// <summary>
        /// Returns the Name of the first EnumIntlNameAttribute on the field, falling back to the
        /// field's own name, or null when no field is given.
        /// </summary>
        public static string GetEnumNameAttributeText(FieldInfo field)
        {
            if (field != null)
            {
                // Passing true asks for inherited attributes as well; only the first match is
                // used.
                object[] ConceptEnumAttribute = field.GetCustomAttributes(typeof(EnumIntlNameAttribute), true);

                if (ConceptEnumAttribute.Length > 0)
                {
                    return (ConceptEnumAttribute[0] as EnumIntlNameAttribute).Name.ToString();
                }
                else
                {
                    return field.Name;
                }
            }

            return null;
        }

        public static string GetEnumNameAttributeText(Enum value)
        {
            // Looks up the field by the value's ToString text. A combined flags value ("A, B") or
            // an undefined number has no matching field, so GetField returns null and the result
            // is null.
            return GetEnumNameAttributeText(value.GetType().GetField(value.ToString()));
        }

        public static string GetEnumDetailsAttributeText(FieldInfo field)
        {
            // Same lookup as the name text but with EnumIntlDetailsAttribute, returning an empty
            // string, not the field name, when the attribute is missing; the field must not be
            // null here.
            object[] ConceptEnumAttribute = field.GetCustomAttributes(typeof(EnumIntlDetailsAttribute), true);

            if (ConceptEnumAttribute.Length > 0)
            {
                return (ConceptEnumAttribute[0] as EnumIntlDetailsAttribute).Name.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetEnumDetailsAttributeText(Enum value)
        {
            // Resolves the field from the value's ToString text and delegates to the FieldInfo
            // overload.
            return GetEnumDetailsAttributeText(value.GetType().GetField(value.ToString()));
        }

        /// <summary>
        /// Gets the path to Application data directory.
        /// </summary>
        static public string ApplicationDataPath
        {
            // Reading the path freezes it: after the first get, any assignment throws
            // NotSupportedException, so code that caches files under this folder never sees the
            // folder move.
            get
            {
                //To not let the user change the algorithm because it could loose the user preference cache.
                _applicationNameFreezed = true;
                return _applicationFolderPath;
            }
            set
            {
                // Before the freeze, assigning the value it already holds does nothing, and any
                // other value replaces it. After the freeze, even assigning the same value throws.
                if (!_applicationNameFreezed)
                {
                    if (_applicationFolderPath != value)
                    {
                        _applicationFolderPath = value;
                    }
                }
                else
                {
                    throw new NotSupportedException("The application folder has already been used. The field is now freezed.");
                }

            }
        }

        /// <summary>
        /// Gets the application name.
        /// </summary>
        static public string ApplicationName { set; get; }

        /// <summary>
        /// Ensures the puo file is created.
        /// </summary>
        /// <param name="forceCopy">if set to <c>true</c> [force copy].</param>
        static public void InitializePuoFile(bool forceCopy = false)
        {
            // The target is the path reported by UserPreference.FilePath. The template is looked
            // up by that file name alone, which File.Exists resolves against the current working
            // directory.
            string puoFile = UserPreference.FilePath;
            string puoTemplateFile = Path.GetFileName(UserPreference.FilePath);

            // Copies when the target is missing or forceCopy is set, but only if the template file
            // exists; the single | evaluates both sides. Either way UserPreference.Reload runs
            // afterwards.
            if ((!File.Exists(puoFile) | forceCopy) && puoTemplateFile != null && File.Exists(puoTemplateFile))
            {
                // Creates the target's folder first, because File.Copy does not create missing
                // directories; overwrite is false, so existing files in it are kept.
                CreateDirectory(Path.GetDirectoryName(puoFile), false, null);
                File.Copy(puoTemplateFile, puoFile, true);
            }

            // Reloads in every case, so preferences reflect the file on disk even when nothing was
            // copied.
            UserPreference.Reload();
        }

        /// <summary>
        /// Determines whether the the application is currently running into Visual Studio.
        /// </summary>
        public static bool IsApplicationInDebugMode
        {
            get
            {
                // True in the designer (license usage mode Designtime) or when a debugger is
                // attached.
                bool isApplicationDebugged = LicenseManager.UsageMode == LicenseUsageMode.Designtime || Debugger.IsAttached;

                if (!isApplicationDebugged)
                {
                    using (var currentProcess = Process.GetCurrentProcess())
                    {
                        // Otherwise treats a process whose name contains "devenv", the Visual
                        // Studio process name, as debugging; the Process object is disposed after
                        // this single check.
                        isApplicationDebugged = currentProcess.ProcessName.ToLowerInvariant().Contains("devenv");
                    }
                }

                return isApplicationDebugged;
            }
        }

        /// <summary>
        /// Derives the name and data path from the entry assembly, for example an entry file
        /// "App.exe" gives ApplicationName "App.exe" and a path of the roaming ApplicationData
        /// folder, then the fixed subfolder, then "App".
        /// </summary>
        static void InitializeApplicationDataPath()
        {
            // GetEntryAssembly returns null when there is no managed entry point, so both values
            // fall back to empty strings.
            if (Assembly.GetEntryAssembly() != null)
            {
                ApplicationName = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                // Assigns through the setter; this does not freeze the path, so startup code may
                // still replace it before the first read.
                ApplicationDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evnelin", Path.GetFileNameWithoutExtension(ApplicationName));
            }
            else
            {
                ApplicationDataPath = string.Empty;
                ApplicationName = string.Empty;
            }
        }



        /// <summary>
        /// Gets the default subjects.
        /// </summary>
        static public IEnumerable<string> DefaultSubjects
        {
            get
            {
                // Lazily builds a one-element list holding DefaultSubject and returns that same
                // list on every later call.
                if (_defaultSubjects == null)
                {
                    _defaultSubjects = new List<string>() { ConceptUtilsUtils.DefaultSubject };
                }
                return _defaultSubjects;
            }
        }

        #region Exceptions

        /// <summary>
        /// Gets the message of the Exception.
        /// </summary>
        /// <param name="e">exception to work on</param>
        /// <returns>Message of Exception</returns>
        static public string GetMessageOf(this Exception e)
        {
            string buffer = string.Empty;
            // Writes one block per exception: its full type name and its quoted message, indented
            // on the next line.
            buffer += string.Format("Exception of type [{0}] occured with message :\n    \"{1}\"\n", e.GetType().FullName, e.Message);

            if (e.InnerException != null)
            {
                // Recurses into the inner exception, so a chain of three exceptions gives three
                // blocks, each after a dashed separator and an "InnerException>" prefix.
                buffer += string.Format("---------------------------------\nInnerException> {0}", GetMessageOf(e.InnerException));
            }

            return buffer;
        }

        static public void LogException(Exception exception)
        {
            // The log file sits in ApplicationDataPath with the application name's extension
            // replaced, so "App.exe" logs to "App.error". Reading ApplicationDataPath here freezes
            // it.
            LogException(Path.Combine(ApplicationDataPath,
                                      Path.ChangeExtension(ApplicationName, "error")),
                                      exception);
        }

        /// <summary>
        /// Log the Exception Error History.
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="type">type</param>
        /// <param name="source">source</param>
        /// <param name="stackTrace">stackTrace</param>
        /// <returns></returns>
        static public void LogException(string message, string type, string source, string stackTrace)
        {
            // Same file location as the Exception overload, for callers that already have the
            // parts as strings.
            LogException(Path.Combine(ApplicationDataPath,
                                      Path.ChangeExtension(ApplicationName, "error")),
                                      message, type, source, stackTrace);
        }

        static public void LogException(string filename, Exception exception)
        {
            // Extract all messages from the exception hierarchy
            string messages = exception.Message;
            // Joins the messages of the whole inner-exception chain with no separator, for example
            // "Outer" then "Inner" gives "OuterInner". Because exception is reassigned while
            // walking, the type, source and stack trace that get logged are those of the innermost
            // exception.
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
                messages += exception.Message;
            }

            // Log to the file:
            LogException(filename, messages, exception.GetType().FullName, exception.Source, exception.StackTrace);
        }

        static private void LogException(string filename, 
                                         string message,
                                         string type,
                                         string source,
                                         string stackTrace)
        {
            // Ensures the log folder exists before the StreamWriter opens the file.
            CreateDirectory(Path.GetDirectoryName(filename), false, null);
            // The second argument true opens in append mode, so each call adds a block at the end
            // of the file and never truncates it.
            using (StreamWriter sw = new StreamWriter(filename, true))
            {
                try
                {

                    // Each entry starts with the invariant-culture timestamp, passed to
                    // StringUtils.AlignText with width 80 and '-' as the fill character, to act as
                    // a separator line between entries.
                    sw.WriteLine(StringUtils.AlignText(DateTime.Now.ToString(CultureInfo.InvariantCulture), StringAlignment.Near, 80, '-'));
                    sw.WriteLine("Unhandled exception occured in application");
                    sw.WriteLine("Type: " + type);
                    sw.WriteLine("Message: " + message);
                    sw.WriteLine("Source: " + source);

                    sw.WriteLine();

                    sw.WriteLine("Stack trace:");
                    sw.WriteLine(stackTrace);
                    sw.WriteLine();
                }
                finally
                {
                    sw.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Determines whether the first type is contained into the second one.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="refType">Type of the ref.</param>
        /// <returns>
        ///   <c>true</c> if the specified type is a; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsA(this Type type, Type refType)
        {
            // True when refType can be assigned from type: the same type, a subclass, or an
            // implemented interface.
            bool isA = refType.IsAssignableFrom(type) || (type == refType);

            // Extra rule for generic reference types: when both types have the same base type,
            // they match on name and namespace alone, ignoring type arguments.
            if (!isA && refType.IsGenericType && refType.BaseType == type.BaseType)
            {
                // For example, type List<int> against refType List<string>: they are not
                // assignable, but both have base type object, name "List`1" and namespace
                // System.Collections.Generic, so the result is true.
                isA = type.Name == refType.Name && type.Namespace == refType.Namespace;
            }

            return isA;
        }

        public static bool IsNullableType(Type type)
        {
            // Only a closed Nullable<T> matches; reference types, string included, give false.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// Returns true when the type is one the save and load routines treat as able to hold null:
        /// Nullable&lt;T&gt;, which yields T (int? yields int), or string, which yields itself.
        /// </summary>
        public static bool GetUnderlyingTypeFromNullableOrSelf(this Type type, out Type underlyingType)
        {
            if (IsNullableType(type))
            {
                underlyingType = Nullable.GetUnderlyingType(type);
                return true;
            }
            else if (type == typeof(string))
            {
                underlyingType = type;
                return true;
            }
            else
            {
                // Any other type is passed through unchanged with false, so callers treat null or
                // empty input as not applicable.
                underlyingType = type;
                return false;
            }
        }

        #region Path and Directory

        /// <summary>
        /// Creates a directory if it does not exist.
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="overwrite">if true delete the contained files and directories</param>
        /// <param name="messages">Collection of messages</param>
        /// <returns>true if the operation success, false otherwise</returns>
        static public bool CreateDirectory(string path, bool overwrite, IMessageCollector messages = null)
        {
            // Returns true unless a file or subfolder could not be deleted; errors from Exists or
            // CreateDirectory are not caught and reach the caller.
            bool isSuccess = true;

            // An empty path does nothing and counts as success.
            if (path != string.Empty)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // With overwrite, the folder is emptied: first its files, then its subfolders,
                // each recursively.
                if (overwrite)
                {
                    // Each failed delete is swallowed and only clears this flag, so the loop still
                    // tries every remaining entry.
                    bool isFileDeitionSucess = true;

                    // delete the contained files
                    foreach (string file in Directory.GetFiles(path))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                            isFileDeitionSucess = false;
                        }
                    }

                    // delete the sub directory
                    foreach (string dir in Directory.GetDirectories(path))
                    {
                        try
                        {
                            Directory.Delete(dir, true);
                        }
                        catch
                        {
                            isFileDeitionSucess = false;
                        }
                    }

                    // After a failed delete, adds one localized message naming the folder to the
                    // collector, if there is one, and returns false.
                    if (!isFileDeitionSucess)
                    {
                        if (messages != null)
                        {
                            messages.Add(Intl.Format("Concept.Utils.CommonUtils.CreateDiretory.FileCouldNotBeDeleted", "Some files could not be deleted in the following directory \"{0}\". \nPlease delete them manually.", new object[]{path}));
                        }

                        isSuccess = false;
                    }
                }
            }

            return isSuccess;
        }

        #endregion

        #region Converters

        static public PhysicalUnitDimension GetAttributePhysicalUnitDimension(this PropertyInfo property)
        {
            // Reads the first ConceptPhysicalUnitDimensionAttribute, inherited ones included, and
            // resolves its Unit through PhysicalUnitDimensions.Get; returns null when the property
            // has none.
            object[] Attrs = property.GetCustomAttributes(typeof(ConceptPhysicalUnitDimensionAttribute), true);

            if (Attrs.Length > 0)
            {
                return PhysicalUnitDimensions.Get((Attrs[0] as ConceptPhysicalUnitDimensionAttribute).Unit);
            }
            else
            {
                return null;
            }
        }

        static public void AddStringConverter(ConceptStringConverter converter)
        {
            // Only one converter per exact Type is allowed; registering a second one for the same
            // type throws NotSupportedException instead of replacing the first.
            if (StringConverterOf(converter.Type) == null)
            {
                _converters.Add(converter);
            }
            else
            {
                throw new NotSupportedException(Intl.Format("Concept.Utils.ConceptUtilsUtils.FileAlreadyExists", "Converter for type '{0}' already exists", new object[]{converter.Type.Name}));
            }
        }

        /// <summary>
        /// Linear search with exact Type equality, so a converter registered for a base class or
        /// interface is not used for derived types. Returns null when none matches.
        /// </summary>
        static public ConceptStringConverter StringConverterOf(Type type)
        {
            foreach (ConceptStringConverter c in _converters)
            {
                if (c.Type == type)
                {
                    return c;
                }
            }
            return null;
        }

        static void InitializeConverters()
        {
            // Starts empty; all converters come from AddStringConverter calls.
            _converters = new List<ConceptStringConverter>();
        }

        /// <summary>
        /// Convert a <see cref="TimeSpan"/> to a string.
        /// </summary>
        /// <param name="timeSpan"><see cref="TimeSpan"/> to convert</param>
        /// <returns>The converted string</returns>
        public static string ConvertTimeSpanToString(TimeSpan timeSpan)
        {
            // Zero and MaxValue have fixed texts; every other value is split into units from days
            // down to nanoseconds.
            if (timeSpan == TimeSpan.Zero)
            {
                return Zero;
            }

            if (timeSpan == TimeSpan.MaxValue)
            {
                return Infinite;
            }

            var sb = new StringBuilder();
            // Works on the raw tick count (100 ns each), peeling off the largest unit first and
            // keeping the remainder.
            long highPrecisionStillToDo = timeSpan.Ticks;

            // A negative value gets a leading "-" and is then processed as its absolute value.
            if (highPrecisionStillToDo < 0)
            {
                sb.Append("-");
                //Take the absolute value
                highPrecisionStillToDo = Math.Abs(highPrecisionStillToDo);
            }

            // Each division takes the whole count of one unit and the modulo keeps what is left
            // for the next smaller unit.
            long days = highPrecisionStillToDo / TimeSpan.TicksPerDay;
            highPrecisionStillToDo %= TimeSpan.TicksPerDay;

            long hours = highPrecisionStillToDo / TimeSpan.TicksPerHour;
            highPrecisionStillToDo %= TimeSpan.TicksPerHour;

            long minutes = highPrecisionStillToDo / TimeSpan.TicksPerMinute;
            highPrecisionStillToDo %= TimeSpan.TicksPerMinute;

            long seconds = highPrecisionStillToDo / TimeSpan.TicksPerSecond;
            highPrecisionStillToDo %= TimeSpan.TicksPerSecond;

            long ms = highPrecisionStillToDo / TimeSpan.TicksPerMillisecond;
            highPrecisionStillToDo %= TimeSpan.TicksPerMillisecond;

            // Example: 12,345,678 ticks gives 1 s, remainder 2,345,678; then 234 ms, remainder
            // 5,678; then 567 us, remainder 8.
            long us = highPrecisionStillToDo / TicksPerMicrosecond;
            // Subtracting us times 10 leaves the same value as modulo by TicksPerMicrosecond: 0 to
            // 9 ticks.
            highPrecisionStillToDo -= (us * 10);

            // Each leftover tick is 100 ns, so 8 ticks gives 800 ns and the example above prints
            // "1s234ms567us800ns".
            long ns = highPrecisionStillToDo * 100;

            // Units with a zero count are left out, so 90 minutes prints "1h30m" with no days or
            // seconds.
            if (days > 0)
            {
                sb.Append(days).Append(DaySymbol);
            }

            if (hours > 0)
            {
                sb.Append(hours).Append(HourSymbol);
            }

            if (minutes > 0)
            {
                sb.Append(minutes).Append(MinuteSymbol);
            }

            if (seconds > 0)
            {
                sb.Append(seconds).Append(SecondSymbol);
            }

            if (ms > 0)
            {
                sb.Append(ms).Append(MsSymbol);
            }

            if (us > 0)
            {
                sb.Append(us).Append(UsSymbol);
            }

            if (ns > 0)
            {
                sb.Append(ns).Append(NsSymbol);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Convert a <see cref="String"/> to a <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="value"><see cref="String"/> to convert</param>
        /// <returns><see cref="TimeSpan"/> representing the string</returns>
        public static TimeSpan ConvertStringToTimeSpan(string value)
        {
            // Rejects empty, whitespace and a bare sign before any matching, because the regex
            // would otherwise accept them as a sign with no units.
            if (string.IsNullOrWhiteSpace(value) || (string.Equals("-", value)) || (string.Equals("+", value)))
            {
                throw new FormatException(string.Format("The following value '{0}' is not a valid TimeSpan!", value));
            }

            TimeSpan timeSpan;

            // "Infinite" in any letter case reads back as TimeSpan.MaxValue, matching
            // ConvertTimeSpanToString.
            if (string.Compare(Infinite, value, StringComparison.OrdinalIgnoreCase) == 0)
            {
                timeSpan = TimeSpan.MaxValue;
            }
            else
            {
                timeSpan = TimeSpan.Zero;
                // Units must appear in descending order, each at most once, with optional sign and
                // no spaces, for example "-1d2h" or "5ms300ns". IgnoreCase also accepts "1H";
                // ExplicitCapture keeps only the named groups.
                var regex =
                    new Regex(
                        @"\A(?<sign>[+|-]?)((?<day>\d+)d)?((?<hour>\d+)h)?((?<minute>\d+)m)?((?<second>\d+)s)?((?<ms>\d+)ms)?((?<us>\d+)us)?((?<ns>\d+)ns)?\z",
                        RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Compiled);

                // With \A and \z the whole string must match, so trailing text such as "1h "
                // fails.
                Match m = regex.Match(value);

                if (m.Success)
                {
                    // Groups that took no part in the match are empty strings, which
                    // TimeSpanFromInputs skips.
                    string sign = m.Groups["sign"].Value.Trim();
                    string day = m.Groups["day"].Value.Trim();
                    string hour = m.Groups["hour"].Value.Trim();
                    string minute = m.Groups["minute"].Value.Trim();
                    string second = m.Groups["second"].Value.Trim();
                    string ms = m.Groups["ms"].Value.Trim();
                    string us = m.Groups["us"].Value.Trim();
                    string ns = m.Groups["ns"].Value.Trim();

                    // Example: "1h30m" gives hour "1" and minute "30", so the result is 1:30:00.
                    timeSpan += TimeSpanFromInputs(sign, day, hour, minute, second, ms, us, ns);
                }
                else
                {
                    // Any text outside the accepted grammar throws FormatException with the
                    // offending value.
                    throw new FormatException(string.Format("The following value '{0}' is not a valid TimeSpan!", value));
                }
            }

            return timeSpan;
        }

        /// <summary>
        /// Convert a <see cref="String"/> to a <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="value"><see cref="String"/> to convert</param>
        /// <param name="timeSpan"><see cref="TimeSpan"/> representing the string</param>
        /// <returns>False if the conversion fails</returns>
        public static bool TryConvertStringToTimeSpan(string value, out TimeSpan timeSpan)
        {
            bool success;
            try
            {
                // Wraps the throwing parser; any exception, including the OverflowException from
                // int.Parse on very long digit runs, counts as failure.
                timeSpan = ConvertStringToTimeSpan(value);
                success = true;
            }
            catch (Exception)
            {
                // On failure the out value is TimeSpan.Zero and the result is false.
                timeSpan = TimeSpan.Zero;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Create a <see cref="TimeSpan"/> from inputs.
        /// </summary>
        /// <param name="sign">Sign of the timeSpan</param>
        /// <param name="day">Days</param>
        /// <param name="hour">Hours</param>
        /// <param name="minute">Minutes</param>
        /// <param name="second">Seconds</param>
        /// <param name="ms">Milliseconds</param>
        /// <param name="us">Microseconds</param>
        /// <param name="ns">Nanoseconds</param>
        /// <returns></returns>
        private static TimeSpan TimeSpanFromInputs(string sign, string day, string hour, string minute, string second, string ms, string us, string ns)
        {
            // Sums the units that are present; each part is read with int.Parse, so a number
            // beyond int range throws.
            TimeSpan timeSpan = TimeSpan.Zero;

            if (!string.IsNullOrEmpty(day))
            {
                timeSpan += TimeSpan.FromDays(int.Parse(day));
            }
            if (!string.IsNullOrEmpty(hour))
            {
                timeSpan += TimeSpan.FromHours(int.Parse(hour));
            }
            if (!string.IsNullOrEmpty(minute))
            {
                timeSpan += TimeSpan.FromMinutes(int.Parse(minute));
            }
            if (!string.IsNullOrEmpty(second))
            {
                timeSpan += TimeSpan.FromSeconds(int.Parse(second));
            }
            if (!string.IsNullOrEmpty(ms))
            {
                timeSpan += TimeSpan.FromMilliseconds(int.Parse(ms));
            }
            if (!string.IsNullOrEmpty(us))
            {
                // Microseconds become ticks directly: "567us" gives 5,670 ticks.
                timeSpan += TimeSpan.FromTicks(int.Parse(us) * TicksPerMicrosecond);
            }
            if (!string.IsNullOrEmpty(ns))
            {
                // Nanoseconds are truncated to whole ticks: "850ns" gives 8 ticks, that is 800 ns.
                timeSpan += TimeSpan.FromTicks(int.Parse(ns) / TicksInNanoseconds);
            }
            // The sign is applied once at the end to the whole sum, so "-1h30m" means minus 90
            // minutes; "+" or no sign keeps it positive.
            if (sign == "-")
            {
                timeSpan = -timeSpan;
            }

            return timeSpan;
        }

        #endregion

        #region Working Directory

        /// <summary>
        /// Adds a working directory to the dictionary.
        /// </summary>
        /// <param name="root">The object to follow</param>
        /// <param name="directoryPath">The working directory</param>
        static public void AddWorkingDirectory(object root, string directoryPath)
        {
            // Null keys are rejected, because Dictionary does not accept them.
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            // The folder must exist when it is added.
            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException("The working directory path doesn't exist!");
            }

            if (_workingDirectories == null)
            {
                _workingDirectories = new Dictionary<object, string>();
            }

            // The first folder added for a root wins; a later call for the same root is ignored
            // without error. Keys use the root's own equality, and the entry keeps the root
            // reachable until RemoveWorkingDirectory is called.
            if (!_workingDirectories.ContainsKey(root))
            {
                _workingDirectories.Add(root, directoryPath);
            }
        }

        /// <summary>
        /// Gets the working directory of an object.
        /// </summary>
        /// <param name="root">The root object</param>
        /// <returns>The working directory if found, otherwise NULL.</returns>
        static public string GetWorkingDirectory(object root)
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            string directoryPath;
            // Returns null both when nothing was ever added and when this root has no entry.
            return _workingDirectories != null && _workingDirectories.TryGetValue(root, out directoryPath) ? directoryPath : null;
        }

        /// <summary>
        /// Determine if the dictionary contains a working directory for this object.
        /// </summary>
        /// <param name="root">The root object</param>
        /// <returns>True if the table contains a working directory for this object, otherwise False.</returns>
        static public bool ContainWorkingDirectory(object root)
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            // False when the table has never been created.
            return _workingDirectories != null && _workingDirectories.ContainsKey(root);
        }

        /// <summary>
        /// Removes the working directory of a defined object.
        /// </summary>
        /// <param name="root">The root object</param>
        static public void RemoveWorkingDirectory(object root)
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            if (_workingDirectories != null)
            {
                // Removing a root that has no entry is a no-op.
                _workingDirectories.Remove(root);
            }
        }

        #endregion

        /// <summary>
        /// Utility routine to assist conversion from "native" types to string. Used by saving routines
        /// </summary>
        /// <param name="obj"></param>
        static public string ToString(Type type, object obj)
        {
            Type TypeOfProperty;

            // For Nullable<T> or string, a null obj writes as an empty string, which FromString
            // reads back as null.
            if (GetUnderlyingTypeFromNullableOrSelf(type, out TypeOfProperty) && obj == null)
            {
                return String.Empty;
            }

            // Switches on the underlying type's full name, so int? is handled by the Int32 case.
            switch (TypeOfProperty.ToString())
            {
                case "System.Int16":
                    {
                        return ((Int16)obj).ToString(CultureInfo.InvariantCulture);
                    }
                case "System.Int32":
                    {
                        return ((int)obj).ToString(CultureInfo.InvariantCulture);
                    }
                case "System.Int64":
                    {
                        return ((Int64)obj).ToString(CultureInfo.InvariantCulture);
                    }
                case "System.SByte":
                    {
                        return ((SByte)(obj)).ToString(CultureInfo.InvariantCulture);
                    }
                case "System.Byte":
                    {
                        return ((Byte)(obj)).ToString(CultureInfo.InvariantCulture);
                    }
                case "System.UInt16":
                    {
                        return ((UInt16)(obj)).ToString(CultureInfo.InvariantCulture);
                    }
                case "System.UInt32":
                    {
                        return ((UInt32)(obj)).ToString(CultureInfo.InvariantCulture);
                    }
                case "System.UInt64":
                    {
                        return ((UInt64)(obj)).ToString(CultureInfo.InvariantCulture);
                    }
                case "System.Boolean":
                    {
                        return ((Boolean)obj).ToString(CultureInfo.InvariantCulture);
                    }
                case "System.Single":
                    {
                        // Invariant number formatting writes '.' as the decimal separator in every
                        // culture, which the invariant parse in FromString expects.
                        return ((Single)(obj)).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    }
                case "System.Double":
                    {
                        return ((Double)(obj)).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    }
                // The invariant general format has whole seconds only, so fractional seconds are
                // not written.
                case "System.DateTime":
                    {
                        return ((DateTime)(obj)).ToString(CultureInfo.InvariantCulture);
                    }
                // Written in the unit text form, for example "1h30m".
                case "System.TimeSpan":
                    {
                        return ConvertTimeSpanToString((TimeSpan)obj);
                    }
                case "System.String":
                    {
                        return (String)(obj);
                    }
                case "System.Char":
                    {
                        return obj.ToString();
                    }
                default:
                    {
                        // Generic recovery of enumeration
                        if (TypeOfProperty.IsSubclassOf(typeof(Enum)))
                        {
                            // Enums are written by ToString, giving a name, or names joined by ",
                            // " for flags, which Enum.Parse in FromString reads back.
                            return obj.ToString();
                        }

                        // Use string converter
                        ConceptStringConverter converter = StringConverterOf(TypeOfProperty);

                        // Any other type needs a converter registered for that exact type.
                        if (converter != null)
                        {
                            try
                            {
                                string saveString = converter.ConvertTo(obj);
                                return saveString;
                            }
                            catch (Exception e)
                            {
                                // A failing converter does not stop the save: the error goes out
                                // as a diagnostic and the value is written as an empty string.
                                WriteDiagnostic(Intl.Format("Concept.Utils.ConceptUtilsUtils.SavingPropertyFailed", "Error saving properties with converter of type '{0}' with message \n{1}", new object[]{TypeOfProperty.ToString(), 
                                                                          e.Message}));

                                return String.Empty;
                            }
                        }
                        else
                        {
                            // A type with no case and no converter throws, so the caller learns at
                            // save time that a converter has to be registered.
                            throw new Exception(Intl.Format("Concept.Utils.ConceptComponent.ErrorSavingProperties", "Error saving properties - type unknown : {0}", new object[]{TypeOfProperty.ToString()}));
                        }
                    }
            }
        }

        /// <summary>
        /// Utility routine to assist conversion from string to "native" types. Used by loading routines
        /// </summary>
        static public object FromString(Type type, string value, IMessageCollector messageCollector, object defaultValue = null)
        {
            Type typeOfProperty;

            // For Nullable<T> or string, null or empty text gives null; for a plain string
            // property an empty value therefore also loads as null, not as an empty string.
            if (GetUnderlyingTypeFromNullableOrSelf(type, out typeOfProperty) && string.IsNullOrEmpty(value))
            {
                return null;
            }

            // Each numeric case parses with the invariant culture and NumberStyles.Any; on failure
            // it reports through WarnDefaultValue and returns defaultValue, which is null unless
            // the caller passes one.
            switch (typeOfProperty.ToString())
            {
                case "System.Int16":
                    {
                        Int16 ret;

                        // NumberStyles.Any also accepts group separators and surrounding white
                        // space, so "1,000" loads as 1000.
                        if (Int16.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }
                        
                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.Int32":
                    {
                        int ret;

                        if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.Int64":
                    {
                        Int64 ret;
                        
                        if (Int64.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.SByte":
                    {
                        SByte ret;

                        if (SByte.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.Byte":
                    {
                        byte ret;

                        if (Byte.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.UInt16":
                    {
                        UInt16 ret;
                        
                        if (UInt16.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.UInt32":
                    {
                        UInt32 ret;

                        if (UInt32.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.UInt64":
                    {
                        UInt64 ret;

                        if (UInt64.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.Boolean":
                    {
                        int i;

                        // Integer text is read first: 0 is false and any other number is true.
                        if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out i))
                        {
                            return Convert.ToBoolean(i);
                        }
                        // Otherwise Convert.ToBoolean accepts "True" or "False" in any case; other
                        // text throws FormatException instead of falling back to defaultValue.
                        return Convert.ToBoolean(value);
                    }
                case "System.Single":
                    {
                        float ret;

                        if (Single.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.Double":
                    {
                        Double ret;

                        if (Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.DateTime":
                    {
                        DateTime ret;

                        // Reads the invariant format that ToString writes.
                        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out ret))
                        {
                            return ret;
                        }

                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.TimeSpan":
                    {
                        TimeSpan ret;

                        // Accepts the same unit text that ConvertTimeSpanToString writes,
                        // including "Infinite".
                        if (TryConvertStringToTimeSpan(value, out ret))
                        {
                            return ret;
                        }
                        
                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                case "System.String":
                    {
                        // A non-empty string is returned as it is.
                        return value;
                    }
                case "System.Char":
                    {
                        char ret;

                        // Char.TryParse succeeds only for exactly one character, so "ab" falls
                        // back to defaultValue.
                        if (Char.TryParse(value, out ret))
                        {
                            return ret;
                        }
                        
                        WarnDefaultValue(messageCollector, value, typeOfProperty, defaultValue);
                        return defaultValue;
                    }
                default:
                    {
                        // Generic enumeration recovery
                        if (typeOfProperty.IsSubclassOf(typeof(Enum)))
                        {
                            // Enum.Parse is case-sensitive and accepts names, comma-joined flag
                            // names or a number; an unknown name throws, and no default is used
                            // here.
                            return Enum.Parse(typeOfProperty, value);
                        }

                        // If we get here, then we need to do a lookup into the converters
                        ConceptStringConverter converter = StringConverterOf(typeOfProperty);

                        if (converter != null)
                        {
                            try
                            {
                                // Registered converters are the fallback for every other type, as
                                // in ToString.
                                return (converter.ConvertFrom(value));
                            }
                            catch (Exception e)
                            {
                                // A converter failure is reported to the collector, if there is
                                // one, and the load goes on with defaultValue.
                                if (messageCollector != null)
                                {
                                    messageCollector.Add(Intl.Format("Concept.Utils.ConceptComponent.ErrorLoadingPropertiesWithConverter", "Error loading properties with converter of type '{0}' with message \n{1}", new object[]{typeOfProperty.ToString(), e.Message}));
                                }

                                return defaultValue;
                            }
                        }
                        else
                        {
                            // A type with no case and no converter stops the load with an
                            // exception.
                            throw new Exception("Error loading properties - type unknown : " + typeOfProperty);
                        }
                    }
            }
        }

        private static void WarnDefaultValue(IMessageCollector messageCollector, string value, Type type, object defaultValue)
        {
            // Without a collector the failed conversion is silent. The message names the rejected
            // text and target type, and quotes the default only when one was given.
            if (messageCollector != null)
            {
                if(defaultValue != null)
                {
                    messageCollector.Add(Intl.Format("Concept.Utils.ConceptUtilsUtils.WarnDefautValue", "Could not convert value '{0}' to type {1}, use of default value '{2}'", new object[]{ value, type.FullName, defaultValue }));
                }
                else
                {
                    messageCollector.Add(Intl.Format("Concept.Utils.ConceptUtilsUtils.WarnValue", "Could not convert value '{0}' to type {1}", new object[]{ value, type.FullName }));
                }
            }
        }

        static public bool SameStrings(string[] stringsA, string[] stringsB)
        {
            // Compares element by element with ordinal string equality; order matters, and two
            // empty arrays count as the same.
            if (stringsA.Length == stringsB.Length)
            {
                for (int i = 0; i < stringsA.Length; i++)
                {
                    // Stops at the first differing element.
                    if (stringsA[i] != stringsB[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Occurs when a diagnostic message is written.
        /// </summary>
        public static event EventHandler<EventArgs<string>> DiagnosticMessageCreated;

        /// <summary>
        /// Outputs the debug information.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void WriteDiagnostic(string message)
        {
            // Without subscribers the message is dropped.
            if (DiagnosticMessageCreated != null)
            {
                // The static event is raised with a null sender and the message wrapped in
                // EventArgs<string>.
                DiagnosticMessageCreated(null, new EventArgs<string>(message));
            }
        }

        /// <summary>
        /// Outputs the debug information.
        /// </summary>
        /// <param name="message">The message.</param>
        [Obsolete("This method will be removed on future release, please use the following method 'WriteDiagnostic'.")]
        public static void WriteDebugInformation(string message)
        {
            // Forwards to WriteDiagnostic, so subscribers see both calls the same way.
            WriteDiagnostic(message);
        }

        static public void WarnPropertyNotFound(IMessageCollector messageCollector, IDataStoreNode node, string path, object defaultValue)
        {
            if (messageCollector != null)
            {
                // An empty node path is shown as "root" in the message.
                string nodePath = node.Path != "" ? node.Path : "root";

                // Quotes the default value in the warning only when one was given, matching
                // WarnDefaultValue.
                if (defaultValue != null)
                {
                    messageCollector.Add(Intl.Format("Concept.Utils.ConceptUtilsUtils.FailedToReadProperty", "Could not read element '{0}' in  node '{1}', use of default value '{2}'", new object[]{path, nodePath, defaultValue.ToString()}));
                }
                else
                {
                    messageCollector.Add(Intl.Format("Concept.Utils.ConceptUtilsUtils.FailedToReadPropertyWithoutDefault", "Could not read element '{0}' in  node '{1}'", new object[]{path, nodePath}));
                }
            }
        }

        /// <summary>
        /// Use this method to measure the average performance of routines
        /// </summary>
        /// <param name="name">Name of the operation</param>
        /// <param name="action">Operation to perform</param>
        /// <param name="count">Number of iterations</param>
        public static void TimeAnalysis(string name, Action action, int count = 1000)
        {
            // Times the whole loop at once, so the per-call figure is an average over count runs.
            Stopwatch timer = Stopwatch.StartNew();

            for (int i = 0; i < count; i++)
            {
                // Runs the action count times in a row on the calling thread.
                action();
            }

            timer.Stop();

            // Divides whole elapsed milliseconds by count, for example 250 ms over 1000 runs
            // prints 0.25 ms; a count of 0 prints NaN.
            Console.WriteLine(string.Format("Op {0} : {1} ms", name, (double)timer.ElapsedMilliseconds/(double)count).ToString());
        }
    }
}
