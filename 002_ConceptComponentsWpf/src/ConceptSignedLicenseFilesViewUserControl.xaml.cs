/*
 * Shows the signed license files held by LicenseRepository.Instance as a collection of view models
 * that is built when the control loads and dropped when it unloads. While it is loaded, the
 * control listens to the repository's collection-change event and copies each add or remove into
 * the observable collection through ConceptUtilsWpfUtils.BeginInvoke. Three lazily created
 * commands copy a chosen .lic file into the license directory, delete the file behind the selected
 * entry, or export license creation data to a .cxml file. Add and remove only touch files, so the
 * list changes only through the repository event.
 */
using Concept.Utils;
using Concept.Utils.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for ConceptSignedLicenseFilesViewUserControl.xaml
    /// </summary>
    public partial class ConceptSignedLicenseFilesViewUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// These names are passed to DoPropertyChanged and must match the property names exactly,
        /// or bindings on those properties will not refresh.
        /// </summary>
        public const string SignedLicenceFilesPropertyName = "SignedLicenceFiles";
        public const string SelectedLicenseViewModelPropertyName = "SelectedLicenseViewModel";

        private ObservableCollection<SignedLicenseFileViewModel> _signedLicenceFiles;
        private SignedLicenseFileViewModel _selectedLicenseViewModel;
        private WpfCommand _commandLicenseCreationData;
        private WpfCommand _commandAdd;
        private WpfCommand _commandRemove;

        public ConceptSignedLicenseFilesViewUserControl()
        {
            InitializeComponent();

            // Loaded and Unloaded can fire more than once over the control's life. The null checks
            // inside the two handlers keep the repository subscription paired, so there is one
            // subscription per built collection.
            Loaded += (sender, e) => InitializeLicencesViewModels();
            Unloaded += (sender, e) => FinalizeLicencesViewModels();
        }

        public ObservableCollection<SignedLicenseFileViewModel> SignedLicenceFiles
        {
            get
            {
                return _signedLicenceFiles;
            }

            set
            {
                // This is a reference comparison, so PropertyChanged is raised only when a
                // different collection instance, or null, is assigned.
                if (_signedLicenceFiles != value)
                {
                    _signedLicenceFiles = value;
                    DoPropertyChanged(SignedLicenceFilesPropertyName);
                }
            }
        }

        public SignedLicenseFileViewModel SelectedLicenseViewModel
        {
            get
            {
                return _selectedLicenseViewModel;
            }

            set
            {
                if (_selectedLicenseViewModel != value)
                {
                    _selectedLicenseViewModel = value;
                    DoPropertyChanged(SelectedLicenseViewModelPropertyName);
                }
            }
        }

        public WpfCommand CommandLicenseCreationData
        {
            get
            {
                // The command is created on first read and cached, so every binding shares one
                // instance and its Executed handler is attached only once.
                if (_commandLicenseCreationData == null)
                {
                    _commandLicenseCreationData = new WpfCommand();
                    _commandLicenseCreationData.Executed += (sender, e) => ShowSaveLicenseCreationDataAsDialog();
                }

                return _commandLicenseCreationData;
            }
        }

        public WpfCommand CommandAdd
        {
            get
            {
                if (_commandAdd == null)
                {
                    _commandAdd = new WpfCommand();
                    _commandAdd.Executed += (sender, e) => AddLicense();
                }

                return _commandAdd;
            }
        }

        public WpfCommand CommandRemove
        {
            get
            {
                if (_commandRemove == null)
                {
                    _commandRemove = new WpfCommand();
                    _commandRemove.Executed += (sender, e) => RemoveLicense();
                    // The command is enabled only while an entry is selected. RemoveLicense relies
                    // on this, because it dereferences SelectedLicenseViewModel without a check.
                    _commandRemove.CanExecuteChecking += (sender, e) => e.CanExecute = (SelectedLicenseViewModel != null);
                }

                return _commandRemove;
            }
        }

        private void AddLicense()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "License (*.lic)|*.lic";

            var result = dialog.ShowDialog();
            // The copy keeps the source file name and overwrites any existing file with that name.
            // For example, picking D:\keys\pro.lic writes LicenseDirectory\pro.lic.
            if (result == true)
                File.Copy(dialog.FileName, Path.Combine(LicenseRepository.Instance.LicenseDirectory, Path.GetFileName(dialog.FileName)), true);
        }

        private void RemoveLicense()
        {
            // Forces the .lic extension onto the license name, so "Pro" and "Pro.txt" both map to
            // "Pro.lic". If no such file exists, the method does nothing.
            var fileToDelete = Path.Combine(LicenseRepository.Instance.LicenseDirectory, Path.ChangeExtension(SelectedLicenseViewModel.License.LicenseNameThreadShared, ".lic"));

            if (File.Exists(fileToDelete))
                File.Delete(fileToDelete);
        }

        private void ShowSaveLicenseCreationDataAsDialog()
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = "Concept File (*.cxml)|*.cxml";

            var result = dialog.ShowDialog();
            if (result == true)
            {
                var filename = dialog.FileName;

                LicenseRepository.Instance.ExportLicenseCreationData(filename);
            }
        }

        private void InitializeLicencesViewModels()
        {
            // The collection is built and the event is subscribed only when no collection exists,
            // so a repeated Loaded neither duplicates entries nor adds a second handler.
            if (SignedLicenceFiles == null)
            {
                SignedLicenceFiles = new ObservableCollection<SignedLicenseFileViewModel>();
                foreach (var license in LicenseRepository.Instance.SignedLicenseFiles)
                    SignedLicenceFiles.Add(new SignedLicenseFileViewModel(license));

                LicenseRepository.Instance.SignedLicenseFilesCollectionChanged += Instance_SignedLicenseFilesCollectionChanged;
            }
        }

        private void FinalizeLicencesViewModels()
        {
            if (SignedLicenceFiles != null)
            {
                // Clearing the property raises PropertyChanged so bound lists empty out. The next
                // Loaded rebuilds the collection from the repository.
                SignedLicenceFiles = null;
                LicenseRepository.Instance.SignedLicenseFilesCollectionChanged -= Instance_SignedLicenseFilesCollectionChanged;
            }
        }

        private void Instance_SignedLicenseFilesCollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            // The change is handed to BeginInvoke instead of being applied inline. This is the
            // same route DoPropertyChanged takes when called off the dispatcher thread.
            ConceptUtilsWpfUtils.BeginInvoke(() =>
                {
                    if (e.Action == CollectionChangeAction.Add)
                        SignedLicenceFiles.Add(new SignedLicenseFileViewModel((SignedLicenseFile)e.Element));

                    if (e.Action == CollectionChangeAction.Remove)
                    {
                        var item = (SignedLicenseFile)e.Element;
                        // Matches entries by reference to the removed SignedLicenseFile and
                        // disposes each match before taking it out of the collection.
                        for (int i = 0; i < SignedLicenceFiles.Count; i++)
                        {
                            if (SignedLicenceFiles[i].License == item)
                            {
                                SignedLicenceFiles[i].Dispose();
                                SignedLicenceFiles.RemoveAt(i);
                            }
                        }
                    }
                });
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void DoPropertyChanged(string propertyName)
        {
            // Without an Application or dispatcher, no notification is sent at all. On the
            // dispatcher thread it is raised at once; from any other thread it is queued through
            // BeginInvoke.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                else
                    ConceptUtilsWpfUtils.BeginInvoke(() => { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); });
            }
        }

        #endregion
    }
}
