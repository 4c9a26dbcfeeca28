/*
 * String editor for a file path, with a command that opens a file dialog and a validation rule
 * that checks the typed path. The dialog writes the chosen file into Value, either as given or
 * relative to InitialDirectory when IsRelativeMode is set. The rule is built on the first read of
 * BaseValidationRule from the current InitialDirectory, FileExtension and FileFilter. After that,
 * only changes to InitialDirectory are pushed into it, through the property-changed callback. The
 * rule accepts an empty path, resolves relative paths against InitialDirectory, and requires the
 * file to exist and its extension to match the filter and the needed extension.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Concept.Intl;
using Microsoft.Win32;

namespace Concept.Utils.Wpf
{
    public class SelectFileEditor : StringEditor
    {
        #region Static constructor

        private const double DefaultColumnValueMinWidth = 300.0;

        /// <summary>
        /// Points the control at its own default style and changes inherited defaults: an
        /// empty-string Value, a 300 px minimum value column and a right-aligned value.
        /// </summary>
        static SelectFileEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (SelectFileEditor), new FrameworkPropertyMetadata(typeof (SelectFileEditor)));
            ValueProperty.OverrideMetadata(typeof (SelectFileEditor), new FrameworkPropertyMetadata(string.Empty));
            ColumnValueMinWidthProperty.OverrideMetadata(typeof (SelectFileEditor), new FrameworkPropertyMetadata(DefaultColumnValueMinWidth));
            ValueAlignmentProperty.OverrideMetadata(typeof (SelectFileEditor), new FrameworkPropertyMetadata(HorizontalAlignment.Right));
        }

        #endregion

        #region Private fields

        private ValidationRule _baseValidationRule;

        private WpfCommand _openFileDialogCommand;

        #endregion

        #region Properties

        /// <summary>
        /// The base validation rule that the editor will use to check the InputTextBox content
        /// </summary>
        public override ValidationRule BaseValidationRule
        {
            // Created on first read with the property values of that moment. FileExtension and
            // FileFilter are copied then and are not updated later.
            get { return _baseValidationRule ?? (_baseValidationRule = new SelectFileEditorValidationRule(InitialDirectory, FileExtension, FileFilter)); }
        }

        /// <summary>
        /// The open file dialog command
        /// </summary>
        public WpfCommand OpenFileDialogCommand
        {
            get
            {
                // Built once per editor. The handler reads InitialDirectory, FileExtension and
                // FileFilter each time it runs, so later property changes apply to the next
                // dialog.
                if (_openFileDialogCommand == null)
                {
                    _openFileDialogCommand = new WpfCommand();
                    _openFileDialogCommand.Executed += (s, e) =>
                                                       {
                                                           var dlg = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
                                                           dlg.InitialDirectory = InitialDirectory;
                                                           dlg.DefaultExt = FileExtension;
                                                           dlg.Filter = FileFilter;
                                                           var res = dlg.ShowDialog();
                                                           // ShowDialog returns a nullable bool, and only an
                                                           // explicit true (the user confirmed a file) changes
                                                           // Value.
                                                           if (res.HasValue && res.Value)
                                                           {
                                                               if (IsRelativeMode)
                                                                   Value = StringUtils.GetRelativeFilePath(dlg.FileName, InitialDirectory);
                                                               else
                                                                   Value = dlg.FileName;
                                                           }
                                                       };
                }
                return _openFileDialogCommand;
            }
        }

        /// <summary>
        /// The file extension
        /// </summary>
        [Category("Common Properties"), Description("The file extension that the control will use")]
        public string FileExtension
        {
            get { return (string) GetValue(FileExtensionProperty); }
            set { SetValue(FileExtensionProperty, value); }
        }

        /// <summary>
        /// The file filter
        /// </summary>
        [Category("Common Properties"), Description("The file filter that the control will use")]
        public string FileFilter
        {
            get { return (string) GetValue(FileFilterProperty); }
            set { SetValue(FileFilterProperty, value); }
        }

        /// <summary>
        /// The initial directory
        /// </summary>
        [Category("Common Properties"), Description("The initial directory that the control will use")]
        public string InitialDirectory
        {
            get { return (string) GetValue(InitialDirectoryProperty); }
            set { SetValue(InitialDirectoryProperty, value); }
        }

        /// <summary>
        /// Indicates if the path is relative to InitialDirectory
        /// </summary>
        [Category("Common Properties"), Description("Indicates if the path is relative to InitialDirectory")]
        public bool IsRelativeMode
        {
            get { return (bool) GetValue(IsRelativeModeProperty); }
            set { SetValue(IsRelativeModeProperty, value); }
        }

        #endregion

        #region Static Properties

        /// <summary>
        /// No default is given, so FileExtension is null and the rule skips the needed-extension
        /// check.
        /// </summary>
        public static readonly DependencyProperty FileExtensionProperty = DependencyProperty.Register(
            "FileExtension", typeof (string), typeof (SelectFileEditor), new UIPropertyMetadata()
            );

        /// <summary>
        /// No default is given, so FileFilter is null and the rule skips the filter check.
        /// </summary>
        public static readonly DependencyProperty FileFilterProperty = DependencyProperty.Register(
            "FileFilter", typeof (string), typeof (SelectFileEditor), new UIPropertyMetadata()
            );

        /// <summary>
        /// The default is the directory of the running process's main module. It is computed once
        /// when the class is initialised and shared by every instance that does not set its own.
        /// </summary>
        public static readonly DependencyProperty InitialDirectoryProperty = DependencyProperty.Register(
            "InitialDirectory", typeof (string), typeof (SelectFileEditor), new PropertyMetadata(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), InitialDirectoryChanged)
            );

        public static readonly DependencyProperty IsRelativeModeProperty = DependencyProperty.Register(
            "IsRelativeMode", typeof (bool), typeof (SelectFileEditor), new PropertyMetadata(false)
            );

        #endregion

        #region The InitialDirectoryChangedCallback method

        private static void InitialDirectoryChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var selectFileEditor = dependencyObject as SelectFileEditor;
            if (selectFileEditor != null)
            {
                // A rule that does not exist yet is not created here; it picks up current values when
                // first read. A null new value leaves the rule's directory as it was.
                var selectFileEditorValidationRule = selectFileEditor._baseValidationRule as SelectFileEditorValidationRule;
                if (selectFileEditorValidationRule != null
                    && dependencyPropertyChangedEventArgs.NewValue != null)
                {
                    selectFileEditorValidationRule.InitialDirectory = dependencyPropertyChangedEventArgs.NewValue.ToString();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Validates a path string for SelectFileEditor. An empty path passes; any other path must name
    /// an existing file, after a relative path is resolved against InitialDirectory, and must meet
    /// the extension rules.
    /// </summary>
    internal class SelectFileEditorValidationRule : ValidationRule
    {
        public SelectFileEditorValidationRule(string initialDirectory, string neededFileExtension, string neededFileFilter)
        {
            InitialDirectory = initialDirectory;
            NeededFileExtension = neededFileExtension;
            NeededFileFilter = neededFileFilter;
        }

        public string InitialDirectory { get; set; }
        public string NeededFileExtension { get; set; }
        public string NeededFileFilter { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string stringValue = (string)value;
            string extension;
            // Path.GetExtension throws ArgumentException for some invalid path strings, and such
            // input is reported with the file-not-found message. The extension is taken from the
            // string as typed, before any relative path is resolved.
            try
            {
                extension = Path.GetExtension(stringValue);
            }
            catch (ArgumentException)
            {
                return new ValidationResult(false, new IntlText("Concept.Utils.Wpf.SelectFileEditorValidationRule.ErrorFileNotFound", "The specified file doesn't exist!"));
            }
            bool hasError = false;
            IntlText errorMessage = null;

            // An empty path is valid, so the field may be left blank.
            if (string.IsNullOrEmpty(stringValue))
                return new ValidationResult(true, null);

            // For example, "C:\data\a.txt" is an absolute URI and is checked as it is, while
            // "sub\a.txt" is relative and is joined to InitialDirectory first.
            var uri = new Uri(stringValue, UriKind.RelativeOrAbsolute);

            if (!uri.IsAbsoluteUri)
                stringValue = GetAbsolutePath(InitialDirectory, stringValue);

            if (File.Exists(stringValue))
            {
                // A filter containing "*.*" anywhere accepts any extension. Otherwise the
                // comparison is exact and case-sensitive: with the filter "Text|*.txt", "a.txt"
                // passes but "a.TXT" fails.
                if (NeededFileFilter != null)
                {
                    var allExtensions = GetExtensionFromFilter(NeededFileFilter);
                    if (!Array.Exists(allExtensions, s => s.Equals(".*")))
                    {
                        bool found = false;
                        for (var i = 0; i < allExtensions.Length; i++)
                        {
                            if (allExtensions[i] == extension)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            hasError = true;
                            errorMessage = Intl.Intl.Format("Concept.Utils.Wpf.SelectFileEditorValidationRule.ErrorFilterExtension", "The file extension must be one of these : {0}!", GetFormattedExtension(allExtensions));
                        }
                    }
                }
                // Checked after the filter, so when both checks fail, the needed-extension message
                // is the one returned.
                if (NeededFileExtension != null && extension != NeededFileExtension)
                {
                    hasError = true;
                    errorMessage = Intl.Intl.Format("Concept.Utils.Wpf.SelectFileEditorValidationRule.ErrorExtension", "The file extension must be : {0}!", NeededFileExtension);
                }
            }
            else
            {
                // Any path that does not name an existing file, a directory included, fails here.
                hasError = true;
                errorMessage = new IntlText("Concept.Utils.Wpf.SelectFileEditorValidationRule.ErrorFileNotFound", "The specified file doesn't exist!");
            }

            return new ValidationResult(!hasError, errorMessage);
        }

        /// <summary>
        /// Joins the extensions with " | ", e.g. [".txt", ".csv"] gives ".txt | .csv".
        /// </summary>
        private string GetFormattedExtension(string[] extensions)
        {
            string result = "";
            for (int i = 0; i < extensions.Length; i++)
            {
                result += extensions[i];
                if (i != extensions.Length - 1)
                    result += " | ";
            }
            return result;
        }

        /// <summary>
        /// Pulls each "*.ext" pattern out of a dialog filter, keeping first-seen order and dropping
        /// duplicates. Only letters, digits or '*' after the dot are captured. Example:
        /// "Text|*.txt;*.TXT|All|*.*" gives [".txt", ".TXT", ".*"].
        /// </summary>
        private string[] GetExtensionFromFilter(string filter)
        {
            var regex = new System.Text.RegularExpressions.Regex(@"\*(?<Extension>\.([a-zA-Z0-9]|\*)+)");
            var matches = regex.Matches(filter);
            var currentExtensions = new System.Collections.Generic.List<string>();
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                var extension = match.Groups["Extension"].Value;
                if (!currentExtensions.Exists(s => s.Equals(extension)))
                    currentExtensions.Add(extension);
            }
            var result = currentExtensions.ToArray();
            return result;
        }

        /// <summary>
        /// Joins referencePath and relativePath and normalises the result, e.g. "C:\data" with
        /// "..\in\a.txt" gives "C:\in\a.txt". If relativePath is itself rooted, Path.Combine
        /// returns it unchanged. Any exception from GetFullPath makes the method return
        /// relativePath untouched.
        /// </summary>
        private static string GetAbsolutePath(string referencePath, string relativePath)
        {
            if (string.IsNullOrEmpty(referencePath))
                throw new ArgumentNullException("referencePath");
            if (string.IsNullOrEmpty(relativePath))
                throw new ArgumentNullException("relativePath");

            var uri = new Uri(Path.Combine(referencePath, relativePath), UriKind.RelativeOrAbsolute);
            try
            {
                // LocalPath keeps the server part of a share path and is already unescaped.
                return Path.GetFullPath(uri.LocalPath);
            }
            catch (Exception)
            {
                return relativePath;
            }
        }
    }
}
