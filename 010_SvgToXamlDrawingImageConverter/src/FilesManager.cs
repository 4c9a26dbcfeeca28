/*
 * Lets the user pick a source folder of SVG files and a destination folder, then converts in two
 * steps. First the shared DirectorySvgConverter writes XAML from the source into the destination.
 * Then XamlFilesToDrawingImagesResourceFileConverter rewrites each path the converter reports into
 * a resource dictionary holding a keyed DrawingImage. Both directory paths are bindable
 * properties, and three lazily created commands drive the dialogs and the conversion.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using SharpVectors.Converters;
using SharpVectors.Renderers;
using SharpVectors.Renderers.Wpf;
using Concept.Utils.Wpf;

#pragma warning disable 1591

namespace SvgToXamlDrawingImageConverter
{
    public class FilesManager : INotifyPropertyChanged
    {
        /// <summary>
        /// These strings are raised as PropertyChanged names, so they must match the property names
        /// exactly or bound controls will not refresh.
        /// </summary>
        public const string SourceDirectoryPropertyName = "SourceDirectory";
        public const string DestinationDirectoryPropertyName = "DestinationDirectory";

        private string _sourceDirectory;
        private string _destinationDirectory;
        /// <summary>
        /// One converter instance is reused for every run, because the Convert command reads its
        /// ConvertedXamlFilePaths right after calling Convert.
        /// </summary>
        private DirectorySvgConverter _directorySvgConverter = new DirectorySvgConverter(new WpfDrawingSettings() { IncludeRuntime = false });


        // wrap properties for UI binding
        public string SourceDirectory
        {
            get { return _sourceDirectory; }
            set
            {
                // The event is raised only on a real change, so picking the same folder again in
                // the dialog does not notify bindings.
                if (_sourceDirectory != value)
                {
                    _sourceDirectory = value;
                    DoPropertyChanged(SourceDirectoryPropertyName);
                }
            }
        }

        public string DestinationDirectory
        {
            get { return _destinationDirectory; }
            set
            {
                if (_destinationDirectory != value)
                {
                    _destinationDirectory = value;
                    DoPropertyChanged(DestinationDirectoryPropertyName);
                }
            }
        }


        // UI binding Commands
        private WpfCommand _commandBrowseSourceDir;
        public WpfCommand CommandBrowseSourceDir
        {
            get
            {
                // The command is built on first access and then cached, so its handlers are
                // attached once however often the binding reads the property.
                if (_commandBrowseSourceDir == null)
                {
                    _commandBrowseSourceDir = new WpfCommand();
                    _commandBrowseSourceDir.Executed += (sender, e) => BrowseSourceDir();
                    // The handler always clears e.Cancel, so no directory state gates this
                    // command.
                    _commandBrowseSourceDir.CanExecuteChecking += (sender, e) => { e.Cancel = false; };
                }
                return _commandBrowseSourceDir;
            }
        }

        private void BrowseSourceDir()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.Description = "Select the source directory of the SVG files.";
            // The dialog opens at the current source folder only if that folder still exists;
            // otherwise it falls back to the process working directory.
            if (!string.IsNullOrEmpty(SourceDirectory) && Directory.Exists(SourceDirectory)) dialog.SelectedPath = SourceDirectory;
            else
            {
                dialog.SelectedPath = Environment.CurrentDirectory;
            }
            dialog.RootFolder = Environment.SpecialFolder.MyComputer;

            // Only an OK result updates the property; cancelling leaves the previous path in
            // place.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.SourceDirectory = dialog.SelectedPath;
            }
        }

        private WpfCommand _commandBrowseDestinationDir;
        public WpfCommand CommandBrowseDestinationDir
        {
            get
            {
                if (_commandBrowseDestinationDir == null)
                {
                    _commandBrowseDestinationDir = new WpfCommand();
                    _commandBrowseDestinationDir.Executed += (sender, e) => BrowseDestinationDir();
                    _commandBrowseDestinationDir.CanExecuteChecking += (sender, e) => { e.Cancel = false; };
                }
                return _commandBrowseDestinationDir;
            }
        }


        /// <summary>
        /// This works like BrowseSourceDir but reads and writes DestinationDirectory.
        /// </summary>
        private void BrowseDestinationDir()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.Description = "Select the destination directory for the converted file.";
            if (!string.IsNullOrEmpty(DestinationDirectory) && Directory.Exists(DestinationDirectory)) dialog.SelectedPath = DestinationDirectory;
            else
            {
                dialog.SelectedPath = Environment.CurrentDirectory;
            }
            dialog.RootFolder = Environment.SpecialFolder.MyComputer;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.DestinationDirectory = dialog.SelectedPath;
            }
        }

        private WpfCommand _commandConvert;
        public WpfCommand CommandConvert
        {
            get
            {
                if (_commandConvert == null)
                {
                    _commandConvert = new WpfCommand();
                    // The order matters here: the SVG-to-XAML pass must finish first, because the
                    // second pass reads the list of paths it produced and overwrites those files
                    // in place.
                    _commandConvert.Executed += (sender, e) =>
                    {
                        // A blank path or a missing source folder makes the command do nothing,
                        // with no message. The destination's existence is not checked here.
                        if (string.IsNullOrWhiteSpace(DestinationDirectory) || string.IsNullOrWhiteSpace(SourceDirectory)
                            || !Directory.Exists(SourceDirectory)) return;

                        //convert the svgs to xaml
                        _directorySvgConverter.Convert(new DirectoryInfo(SourceDirectory), new DirectoryInfo(DestinationDirectory));

                        //convert the drawings to resource dictionaries
                        XamlFilesToDrawingImagesResourceFileConverter.Convert(_directorySvgConverter.ConvertedXamlFilePaths);
                    };
                    _commandConvert.CanExecuteChecking += (sender, e) => { e.Cancel = false; };
                }
                return _commandConvert;
            }
        }
        
        
        // INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, PropertyChanged is null and the call does nothing.
        /// </summary>
        protected void DoPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
