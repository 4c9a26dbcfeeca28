/*
 * Holds the program's translations as a list of languages, each a table from item id to text, and
 * loads them from UTF-16 text files. Loading reads a file line by line: blank and "//" lines are
 * skipped, "#Language" and "#Import" lines define languages or pull in other files relative to the
 * current one, and every other line must have the form CODE!id=text. Lookups try the selected
 * language, then the default language, then the caller's fallback text. The selected code is saved
 * to the user options, and changing it raises SelectedLanguageChanged. Nested imports are tracked
 * in a set so that a file cannot import itself, directly or through other files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Concept.Utils
{
    public class IntlDictionnary
    {
        public const string CommandMark = "#";
        public const string CommentMark = "//";
        public const char TranslationSeparator = '=';
        public const char LanguageCodeSeparator = '!';
        public const string CommandLanguage = "Language";
        public const string CommandImport = "Import";
        public const string LanguageDefault = "Default";
        /// <summary>
        /// Listeners are notified through OnSelectedLanguageChanged, and only when
        /// SelectedLanguageCode actually changes value.
        /// </summary>
        public ConceptWeakEventSource SelectedLanguageChanged;
        /// <summary>
        /// Key under which the selected language code is stored in UserPreference.UserOptions and
        /// read back by GetLastSelectedLanguageCode.
        /// </summary>
        private const string SelectedCodeEntry = "Concept.Utils.IntlDictionary.SelectedLanguageCode";


        private string _selectedLanguageCode;
        /// <summary>
        /// Every file that was opened, across all loads; it uses the default case-sensitive
        /// comparer and is emptied neither by Clear nor by LoadFromFile.
        /// </summary>
        private readonly HashSet<string> _importedFiles;
        /// <summary>Files whose import is under way, from the loaded file down to the current one.</summary>
        private readonly HashSet<string> _filesBeingImported = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

        public IntlDictionnary()
        {
            Languages = new List<IntlLanguage>();
            _importedFiles = new HashSet<string>();
            _selectedLanguageCode = String.Empty;
            DefaultLanguageCode = String.Empty;
            SelectedLanguageChanged = new ConceptWeakEventSource();
        }

        public List<string> ImportedFiles
        {
            get
            {
                // Returns a copy, so callers cannot change the set through it.
                return _importedFiles.ToList();
            }
        }

        public IntlLanguage GetLanguage(string languageCode)
        {
            IntlLanguage result = null;
            // Codes are stored upper-cased, so "fr" and "FR" reach the same language. An unknown
            // code creates and adds a new empty language, so this is never a pure lookup;
            // Translate checks HasLanguageCode first to avoid that.
            string lCode = languageCode.ToUpper();
            foreach (IntlLanguage language in Languages)
                if (language.Code == lCode)
                {
                    result = language;
                    break;
                }
            if (result == null)
            {
                result = new IntlLanguage(lCode);
                Languages.Add(result);
            }
            return result;
        }

        public void SetLanguageName(string languageCode, string languageName)
        {
            GetLanguage(languageCode).Name = languageName;
        }

        public void SetLanguageName(string languageCode, string languageName, string iconPath)
        {
            IntlLanguage language = GetLanguage(languageCode);
            language.Name = languageName;
            // The icon path is kept only if it names an existing file; otherwise any earlier icon
            // stays.
            if ((!String.IsNullOrWhiteSpace(iconPath)) && File.Exists(iconPath))
                language.IconPath = iconPath;
        }

        public bool HasLanguageName(string languageName)
        {
            foreach (IntlLanguage language in Languages)
                if (StringUtils.SameText(language.Name, languageName))
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the code of the first language whose name matches, or an empty string when none
        /// does.
        /// </summary>
        public string GetLanguageCode(string languageName)
        {
            foreach (IntlLanguage language in Languages)
                if (StringUtils.SameText(language.Name, languageName))
                    return language.Code;
            return String.Empty;
        }

        public bool HasLanguageCode(string languageCode)
        {
            foreach (IntlLanguage language in Languages)
                if (StringUtils.SameText(language.Code, languageCode))
                    return true;
            return false;
        }

        public string GetLanguageName(string languageCode)
        {
            foreach (IntlLanguage language in Languages)
                if (StringUtils.SameText(language.Code, languageCode))
                    return language.Name;
            return String.Empty;
        }

        public List<IntlLanguage> Languages { get; private set; }

        public void Add(string languageCode, string itemCode, string text)
        {
            // Creates the language on first use; a later entry with the same code and id replaces
            // the earlier text.
            GetLanguage(languageCode).SetTranslation(itemCode, text);
        }

        public void Clear()
        {
            // Only the languages are dropped; DefaultLanguageCode, the selected code and the
            // imported-file list keep their values.
            Languages.Clear();
        }

        public string DefaultLanguageCode { get; set; }

        public string SelectedLanguageCode
        {
            get
            {
                return _selectedLanguageCode;
            }
            set
            {
                // Assigning the current value does nothing; a new value is saved to the user
                // options before listeners are told.
                if (_selectedLanguageCode != value)
                {
                    _selectedLanguageCode = value;
                    UserPreference.UserOptions.WriteString(SelectedCodeEntry, _selectedLanguageCode);
                    OnSelectedLanguageChanged();
                }
            }
        }

        public void GetLastSelectedLanguageCode()
        {
            // Goes through the setter, so restoring a different code also rewrites the preference
            // and raises SelectedLanguageChanged.
            if (UserPreference.UserOptions.HasItem(SelectedCodeEntry))
                SelectedLanguageCode = UserPreference.UserOptions.ReadString(SelectedCodeEntry, LanguageDefault, null);
        }

        public string Translate(IntlLanguage language, string itemCode, string defaultText)
        {
            // A language that has the id with empty text returns defaultText from its own
            // Translate and does not fall back to the default language.
            if (language.HasTranslation(itemCode))
                return language.Translate(itemCode, defaultText);
            if (HasLanguageCode(DefaultLanguageCode))
                return GetLanguage(DefaultLanguageCode).Translate(itemCode, defaultText);
            return defaultText;
        }

        public string Translate(string languageCode, string itemCode, string defaultText)
        {
            // Checked first because GetLanguage would otherwise add an empty language for an
            // unknown code; an unknown code returns defaultText at once, without trying the
            // default language.
            if (HasLanguageCode(languageCode))
            {
                IntlLanguage language = GetLanguage(languageCode);
                return Translate(language, itemCode, defaultText);
            }
            return defaultText;
        }

        public string Translate(string itemCode, string defaultText)
        {
            return Translate(SelectedLanguageCode, itemCode, defaultText);
        }

        public void LoadFromFile(string filePath, IMessageCollector messageCollector)
        {
            // Replaces the languages with those in filePath and the files it imports, whereas
            // AppendFromFile alone adds to what is already loaded.
            Clear();
            AppendFromFile(filePath, messageCollector);
        }

        public void AppendFromFile(string filePath, IMessageCollector messageCollector)
        {
            // An empty calling name marks the top-level file, which selects the loading error
            // message rather than the import one.
            ExecuteImport("", filePath, messageCollector);
        }

        #region ExecuteImport

        private bool IsComment(string text)
        {
            // Lines are trimmed before this test, so blank and whitespace-only lines are skipped
            // like comments.
            if (text == "")
                return true;
            return text.StartsWith(CommentMark); 
        }

        private bool IsCommand(string text)
        {
            return text.StartsWith(CommandMark);
        }

        private void ExecuteImport(string callingFileName, string fileName, IMessageCollector messageCollector)
        {
            // Refuses a file that is already being imported up the chain, whether it imports
            // itself directly or through others, such as A importing B which imports A. The
            // calling file is in the set, compared ignoring case as StringUtils.SameText does.
            if (!_filesBeingImported.Contains(fileName))
            {
                if (File.Exists(fileName))
                {
                    // Added before reading so any #Import met inside can see it, and removed once
                    // the file is done, even after a failure, so the same file may still be
                    // imported again later at another point in the chain.
                    _filesBeingImported.Add(fileName);
                    try
                    {
                        // Commands run as soon as their line is read, so an #Import is processed
                        // in full before the next line of this file.
                        using (StreamReader reader = new StreamReader(fileName, Encoding.Unicode))
                        {
                            // Recorded before reading, so a file that fails midway still appears
                            // in ImportedFiles.
                            _importedFiles.Add(fileName);
                            while (!reader.EndOfStream)
                            {

                                string text = reader.ReadLine().Trim();
                                if (IsCommand(text))
                                    ExecuteImportCommand(fileName, text, messageCollector);
                                else
                                    if (!IsComment(text))
                                        ExecuteImportData(fileName, text, messageCollector);
                            }
                        }
                    }
                    catch (Exception E)
                    {
                        // Any exception ends the reading of this file while lines already read
                        // keep their effect; the message names the importing file for an import,
                        // or the file itself for the top-level load.
                        if (messageCollector != null) 
                            if (callingFileName != "")
                                messageCollector.Add(Intl.Format("Concept.Utils.IntlDictionary.ImportError", "Exception {0} while executing import command from file {1}: '{2}'", E.GetType().FullName, callingFileName, E.Message));
                            else
                                messageCollector.Add(Intl.Format("Concept.Utils.IntlDictionary.LoadingError", "Exception {0} while loading file {1}: '{2}'", E.GetType().FullName, fileName, E.Message));
                    }
                    _filesBeingImported.Remove(fileName);
                }
                else
                    if (messageCollector != null) 
                        messageCollector.Add(Intl.Format("Concept.Utils.IntlDictionary.MissingFile", "The file {0} does not exist!'", fileName));
            }
            else
                if (messageCollector != null) 
                    messageCollector.Add(Intl.Text("Concept.Utils.IntlDictionary.LoadingError", "Recursive import of \"" + fileName + "\""));
        }

        private string ExtractCommandName(string commandLine)
        {
            // For "#Import x.txt" the first space is at 7, so the name is the six characters after
            // the mark, "Import"; with no space, the whole rest of the line is the name.
            int index = commandLine.IndexOf(' ');
            if (index >= 0)
                return commandLine.Substring(1, index - 1).Trim();
            return commandLine.Substring(1, commandLine.Length - 1).Trim();
        }

        private string ExtractCommandArguments(string commandLine)
        {
            int index = commandLine.IndexOf(' ');
            // Everything after the first space, trimmed; a line with no space has no arguments.
            if (index >= 0)
                return commandLine.Substring(index + 1, commandLine.Length - index - 1).Trim();
            return String.Empty;
        }

        private string[] SplitArguments(string arguments)
        {
            // Splits on every '=' and drops empty pieces, so a name or path that contains '='
            // changes the piece count and the line is rejected.
            return arguments.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private void DefineLanguage(string code, string name, string iconPath = null)
        {
            // A language named Default is not added; its code becomes DefaultLanguageCode, the
            // fallback used by Translate.
            if (StringUtils.SameText(name, LanguageDefault))
                DefaultLanguageCode = code;
            else
                SetLanguageName(code, name, iconPath);
        }

        private void ExecuteImportCommand(string callingFileName, string commandLine, IMessageCollector messageCollector)
        {
            string commandName = ExtractCommandName(commandLine);
            string commandArguments = ExtractCommandArguments(commandLine);
            if (StringUtils.SameText(commandName, CommandLanguage))
            {
                string[] args = SplitArguments(commandArguments);

                // Arguments are name=code or name=code=icon, each passed through
                // ExtractQuotedString, so in #Language "Deutsch"="DE" args[0] is the name and
                // args[1] the code. Any other count is reported as unexpected text.
                if (args.Length == 3)
                    DefineLanguage(StringUtils.ExtractQuotedString(args[1]), StringUtils.ExtractQuotedString(args[0]), StringUtils.ExtractQuotedString(args[2]));
                else
                    if (args.Length == 2)
                        DefineLanguage(StringUtils.ExtractQuotedString(args[1]), StringUtils.ExtractQuotedString(args[0]));
                    else
                        BadText(callingFileName, commandLine, messageCollector);
            }
            else
                if (StringUtils.SameText(commandName, CommandImport))
                {
                    // Environment variables in the path are expanded, then it is resolved against
                    // the directory of the importing file; a rooted argument replaces that
                    // directory, as Path.Combine does.
                    commandArguments = Environment.ExpandEnvironmentVariables(StringUtils.ExtractQuotedString(commandArguments));
                    string importFilePath = Path.Combine(Path.GetDirectoryName(callingFileName), commandArguments);
                    ExecuteImport(callingFileName, importFilePath, messageCollector);
                }
                else
                    BadText(callingFileName, commandLine, messageCollector);
        }

        private void ExecuteImportData(string callingFileName, string text, IMessageCollector messageCollector)
        {
            int p = text.IndexOf(TranslationSeparator);
            // p > 0 requires something before the first '='; only that first '=' splits the line,
            // so the translation itself may contain '='.
            if (p > 0)
            {
                string leftPart = text.Substring(0, p);
                string translation = StringUtils.ExtractQuotedString(text.Substring(p + 1, text.Length - p - 1));
                p = leftPart.IndexOf(LanguageCodeSeparator);
                // The part before '=' is code!id, split at its first '!'; for DE!Menu.File="Datei"
                // the id Menu.File is added to language DE with the text after '=' passed through
                // ExtractQuotedString.
                if (p > 0)
                {
                    string code = leftPart.Substring(0, p);
                    string id = leftPart.Substring(p + 1, leftPart.Length - p - 1);
                    Add(code, id, translation);
                }
                else
                    BadText(callingFileName, text, messageCollector);
            }
            else
                BadText(callingFileName, text, messageCollector);
        }

        private void BadText(string fileName, string text, IMessageCollector messageCollector)
        {
            // Bad lines are only reported, and loading goes on with the next line.
            if (messageCollector != null) 
                messageCollector.Add(Intl.Format("Concept.Utils.IntlDictionary.UnexpectedText", "Unexpected text in input file \"{0}\" : {1}", fileName, text));
        }

        /// <summary>
        /// Virtual so a subclass can act on the change; an override that does not call the base
        /// method stops the event.
        /// </summary>
        protected virtual void OnSelectedLanguageChanged()
        {
            SelectedLanguageChanged.RaiseEvent();
        }

        #endregion
    }
}
