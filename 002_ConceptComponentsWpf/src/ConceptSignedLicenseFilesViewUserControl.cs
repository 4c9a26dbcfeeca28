/*
 * Shows the repository's signed license files as a list of view models, and lets the user add or
 * remove license files and export license creation data. When the control loads, it builds
 * SignedLicenceFiles from LicenseRepository.Instance and subscribes to the repository's
 * collection-changed event. When it unloads, it drops the list and unsubscribes, so the next load
 * rebuilds the list. The add and remove commands only copy or delete files in the repository's
 * license directory; the list itself changes through that event, whose updates are queued onto the
 * UI dispatcher. Property notifications go through DoPropertyChanged, which also routes them to
 * the dispatcher.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.ObjectModel;
using Concept.Utils;
using Concept.Utils.Wpf;
using System.IO;

namespace Concept.Components.Wpf
{
    public partial class ConceptSignedLicenseFilesViewUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Name passed to DoPropertyChanged, so bindings refresh when the whole collection is
        /// replaced or cleared, not only when items change.
        /// </summary>
        public const string SignedLicenceFilesPropertyName = "SignedLicenceFiles";
        private ObservableCollection<SignedLicenseFileViewModel> _signedLicenceFiles;
        public ObservableCollection<SignedLicenseFileViewModel> SignedLicenceFiles
        {
            get { return _signedLicenceFiles; }
            set
            {
                // The notification is raised only when the reference changes; assigning the same
                // collection again raises nothing.
                if (_signedLicenceFiles != value)
                {
                    _signedLicenceFiles = value;
                    this.DoPropertyChanged(SignedLicenceFilesPropertyName);
                }
            }
        } 

        public const string SelectedLicenseViewModelPropertyName = "SelectedLicenseViewModel";
        private SignedLicenseFileViewModel _selectedLicenseViewModel;
        public SignedLicenseFileViewModel SelectedLicenseViewModel
        {
            get { return _selectedLicenseViewModel; }
            set
            {
                // Tracks the row selected in the view. CommandRemove is available only while this
                // is non-null, and RemoveLicense reads its License.
                if (_selectedLicenseViewModel != value)
                {
                    _selectedLicenseViewModel = value;
                    this.DoPropertyChanged(SelectedLicenseViewModelPropertyName);
                }
            }
        } 
 
        public ConceptSignedLicenseFilesViewUserControl()
        {
            this.InitializeComponent();

            // Ties the repository subscription to the control's time in the visual tree, so an
            // unloaded control stops receiving repository updates.
            this.Loaded += (sender, e) => this.InitializeLicencesViewModels();
            this.Unloaded += (sender, e) => this.FinalizeLicencesViewModels();
        }

        #region Commands
        private WpfCommand _commandLicenseCreationData;
        public WpfCommand CommandLicenseCreationData
        {
            get
            {
                // Each command is created on first read and cached, so every binding gets the same
                // instance with a single handler attached.
                if (_commandLicenseCreationData == null)
                {
                    _commandLicenseCreationData = new WpfCommand();
                    _commandLicenseCreationData.Executed += (sender, e) => this.ShowSaveLicenseCreationDataAsDialog();
                }

                return _commandLicenseCreationData;
            }
        }

        private WpfCommand _commandAdd;
        public WpfCommand CommandAdd
        {
            get
            {
                if (_commandAdd == null)
                {
                    _commandAdd = new WpfCommand();
                    _commandAdd.Executed += (sender, e) => this.AddLicense();
                }

                return _commandAdd;
            }
        }

        private WpfCommand _commandRemove;
        public WpfCommand CommandRemove
        {
            get
            {
                if (_commandRemove == null)
                {
                    _commandRemove = new WpfCommand();
                    _commandRemove.Executed += (sender, e) => this.RemoveLicense();
                    // Removal needs a selection because RemoveLicense dereferences
                    // SelectedLicenseViewModel without a null check.
                    _commandRemove.CanExecuteChecking += (sender, e) => e.CanExecute = this.SelectedLicenseViewModel != null;
                }

                return _commandRemove;
            }
        }
        #endregion

        #region InitializeLicencesViewModels
        private void AddLicense()
        {
            // Copies the chosen .lic file into the repository's license directory under its own
            // file name, overwriting any file with that name. The list is not touched here and
            // changes only through the collection-changed handler. Cancelling the dialog does
            // nothing.
            var fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = "License (*.lic)|*.lic";
            if (fileDialog.ShowDialog() == true)
            {
                File.Copy(fileDialog.FileName, Path.Combine(LicenseRepository.Instance.LicenseDirectory, Path.GetFileName(fileDialog.FileName)), true);
            }
        }

        private void RemoveLicense()
        {
            // Builds the path from the license name with its extension forced to .lic; for
            // example, the name Pro.v2 becomes Pro.lic inside the license directory. If the file
            // is missing, nothing happens.
            string filePath = Path.Combine(LicenseRepository.Instance.LicenseDirectory, Path.ChangeExtension(this.SelectedLicenseViewModel.License.LicenseNameThreadShared, ".lic"));
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        private void ShowSaveLicenseCreationDataAsDialog()
        {
            var fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.Filter = "Concept File (*.cxml)|*.cxml";

            if (fileDialog.ShowDialog() == true)
            {
                string filePath = fileDialog.FileName;
                // Writes the repository's license creation data to the chosen .cxml path; a
                // cancelled dialog leaves everything unchanged.
                LicenseRepository.Instance.ExportLicenseCreationData(filePath);
            }
        }
        #endregion

        #region InitializeLicencesViewModels
        private void InitializeLicencesViewModels()
        {
            // The null check makes repeated Loaded events harmless: the list is built and the
            // handler subscribed only once, until FinalizeLicencesViewModels sets the list back to
            // null.
            if (this.SignedLicenceFiles == null)
            {
                this.SignedLicenceFiles = new ObservableCollection<SignedLicenseFileViewModel>();

                // Each repository file gets its own new wrapper view model on every load.
                foreach (var signedLicenseFile in LicenseRepository.Instance.SignedLicenseFiles)
                {
                    this.SignedLicenceFiles.Add(new SignedLicenseFileViewModel(signedLicenseFile));
                }

                LicenseRepository.Instance.SignedLicenseFilesCollectionChanged += Instance_SignedLicenseFilesCollectionChanged;
            }
        }

        private void FinalizeLicencesViewModels()
        {
            if (this.SignedLicenceFiles != null)
            {
                // Setting the list to null raises the change notification, which empties bound
                // views and lets InitializeLicencesViewModels run again on the next load.
                this.SignedLicenceFiles = null;
                LicenseRepository.Instance.SignedLicenseFilesCollectionChanged -= Instance_SignedLicenseFilesCollectionChanged;
            }
        }

        private void Instance_SignedLicenseFilesCollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            // The event may arrive on another thread, so the list update is queued on the UI
            // dispatcher. Actions other than Add and Remove are ignored.
            ConceptUtilsWpfUtils.BeginInvoke(() =>
            {
                if (e.Action == CollectionChangeAction.Add)
                {
                    this.SignedLicenceFiles.Add(new SignedLicenseFileViewModel((SignedLicenseFile)e.Element));
                }

                if (e.Action == CollectionChangeAction.Remove)
                {
                    var license = (SignedLicenseFile)e.Element;
                    // Matches by reference against the removed SignedLicenseFile, and disposes
                    // each matching view model before taking it out of the list.
                    for (int i = 0; i < this.SignedLicenceFiles.Count; i++)
                    {
                        if (this.SignedLicenceFiles[i].License == license)
                        {
                            this.SignedLicenceFiles[i].Dispose();
                            this.SignedLicenceFiles.RemoveAt(i);
                        }
                    }
                }
            });
        }
        #endregion

        #region INodePropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Eleva il evento PropertyChanged.
        /// </summary>
        protected void DoPropertyChanged(string propertyName)
        {
            // If there is no running Application or no dispatcher, no event is raised. On the
            // dispatcher thread, handlers run at once; from any other thread, the raise is queued
            // through BeginInvoke.
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                bool checkAccess = System.Windows.Application.Current.Dispatcher.CheckAccess();

                if (checkAccess)
                {
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                }
                else
                {
                    ConceptUtilsWpfUtils.BeginInvoke(() =>
                    {
                        if (this.PropertyChanged != null)
                        {
                            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                        }
                    });
                }
            }
        }
        #endregion 
    }
}
