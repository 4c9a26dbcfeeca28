/*
 * Navigation page that lists the signed license files known to LicenseRepository.Instance, lets
 * the user add or remove license files, and exports license creation data. On Loaded it builds one
 * SignedLicenseFileViewModel per repository file and subscribes to the repository's
 * collection-changed event. On Unloaded it drops the list and unsubscribes, so the view tracks the
 * repository only between those two events. Adding and removing work on files in the repository's
 * license directory and never touch the list directly; within this class the list changes only in
 * the repository event handler. The commands are created lazily on first access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;
using Concept.Utils;
using System.Collections.ObjectModel;

namespace Concept.Components.Wpf
{
    public class ConceptSignedLicenseFilesView : NavigationControlItem
    {
        static ConceptSignedLicenseFilesView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptSignedLicenseFilesView), new FrameworkPropertyMetadata(typeof(ConceptSignedLicenseFilesView)));    
        }

        public ConceptSignedLicenseFilesView()
        {
            // Setting up on Loaded pairs each subscription with the cleanup on Unloaded. The null
            // checks in both methods keep repeated Loaded or Unloaded events from subscribing
            // twice or from removing a handler that was never added.
            Loaded += (sender, e) => { InitializeLicencesViewModels(); };
            Unloaded += (sender, e) => { FinalizeLicencesViewModels(); };
        }

        public const string SignedLicenceFilesPropertyName = "SignedLicenceFiles";
        private ObservableCollection<SignedLicenseFileViewModel> _signedLicenceFiles;
        public ObservableCollection<SignedLicenseFileViewModel> SignedLicenceFiles
        {
            get { return _signedLicenceFiles; } 
            set { if(_signedLicenceFiles != value) { _signedLicenceFiles = value; DoPropertyChanged(SignedLicenceFilesPropertyName); } }
        }

        public const string SelectedLicenseViewModelPropertyName = "SelectedLicenseViewModel";
        private SignedLicenseFileViewModel _selectedLicenseViewModel;
        /// <summary>
        /// Bound to the list's selection; CommandRemove can run only while this is non-null.
        /// </summary>
        public SignedLicenseFileViewModel SelectedLicenseViewModel 
        { 
            get { return _selectedLicenseViewModel; } 
            set { if(_selectedLicenseViewModel != value) { _selectedLicenseViewModel = value; DoPropertyChanged(SelectedLicenseViewModelPropertyName); } }
        }

        private WpfCommand _commandLicenseCreationData;
        public WpfCommand CommandLicenseCreationData
        {
            get 
            {
                // Built on first access so the Executed handler is attached once, however often
                // bindings read the property.
                if(_commandLicenseCreationData == null)
                {
                    _commandLicenseCreationData = new WpfCommand();
                    _commandLicenseCreationData.Executed += (sender, e) =>
                    {
                        ShowSaveLicenseCreationDataAsDialog();
                    };
                }
                return _commandLicenseCreationData;
            }
        }

        private WpfCommand _commandAdd;
        public WpfCommand CommandAdd
        {
            get
            {
                if(_commandAdd == null)
                {
                    _commandAdd = new WpfCommand();
                    _commandAdd.Executed += (sender, e) =>
                    {
                        AddLicense();
                    };
                }
                return _commandAdd;
            }
        }

        private WpfCommand _commandRemove;
        public WpfCommand CommandRemove
        {
            get
            {
                if(_commandRemove == null)
                {
                    _commandRemove = new WpfCommand();
                    _commandRemove.Executed += (sender, e) =>
                        {
                            RemoveLicense();
                        };
                    // Removing is possible only with a selection, which RemoveLicense relies on
                    // when it dereferences SelectedLicenseViewModel.
                    _commandRemove.CanExecuteChecking += (sender, e) =>
                        {
                            e.CanExecute = SelectedLicenseViewModel != null;
                        };
                }
                return _commandRemove;
            }
        }

        private void AddLicense()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "License (*.lic)|*.lic";
            if(dialog.ShowDialog() == true)
            {
                // The third argument overwrites a file of the same name already in the directory,
                // so picking Pro.lic twice replaces LicenseDirectory\Pro.lic instead of failing.
                System.IO.File.Copy(dialog.FileName, System.IO.Path.Combine(LicenseRepository.Instance.LicenseDirectory, System.IO.Path.GetFileName(dialog.FileName)), true);
            }
        }

        private void RemoveLicense()
        {
            // The file name is the license name with its extension forced to .lic, so both Pro and
            // Pro.cxml give Pro.lic; a missing file is skipped without error.
            string filePath = System.IO.Path.Combine(LicenseRepository.Instance.LicenseDirectory, System.IO.Path.ChangeExtension(SelectedLicenseViewModel.License.LicenseNameThreadShared, ".lic"));
            if(System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
        }

        private void ShowSaveLicenseCreationDataAsDialog()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Concept File (*.cxml)|*.cxml";
            if(dialog.ShowDialog() == true)
            {
                var fileName = dialog.FileName;
                // A cancelled dialog, where ShowDialog returns false or null, exports nothing.
                LicenseRepository.Instance.ExportLicenseCreationData(fileName);
            }
        }

        public override IntlText NavigationMenuTitle
        {
            get { return new IntlText("Concept.Components.Wpf.ConceptSignedLicenseFilesView.NavigationControl.MenuTitle", "Licenses"); }
        }

        public override IntlText NavigationMenuCategory
        {
            get { return NavigationControl.CategoryGeneral; }
        }

        private void InitializeLicencesViewModels()
        {
            if(SignedLicenceFiles == null)
            {
                // The list is built and the handler subscribed only when no list exists, which is
                // true on first load and after every unload.
                SignedLicenceFiles = new ObservableCollection<SignedLicenseFileViewModel>();

                foreach(var signedLicenseFile in LicenseRepository.Instance.SignedLicenseFiles)
                {
                    SignedLicenceFiles.Add(new SignedLicenseFileViewModel(signedLicenseFile));
                }

                LicenseRepository.Instance.SignedLicenseFilesCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(Instance_SignedLicenseFilesCollectionChanged);
            }
        }

        private void FinalizeLicencesViewModels()
        {
            if(SignedLicenceFiles != null)
            {
                SignedLicenceFiles = null;

                // A freshly created delegate still removes the earlier subscription, because
                // delegate equality compares the target instance and the method.
                LicenseRepository.Instance.SignedLicenseFilesCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(Instance_SignedLicenseFilesCollectionChanged);
            }
        }

        private void Instance_SignedLicenseFilesCollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            // The list change is queued through ConceptUtilsWpfUtils.BeginInvoke rather than
            // applied inside the handler; only Add and Remove are handled, and any other action is
            // ignored.
            ConceptUtilsWpfUtils.BeginInvoke(new Action(() =>
            {
                if (e.Action == System.ComponentModel.CollectionChangeAction.Add)
                {
                    SignedLicenceFiles.Add(new SignedLicenseFileViewModel((SignedLicenseFile)e.Element));
                }

                if (e.Action == System.ComponentModel.CollectionChangeAction.Remove)
                {
                    var signedLicenseFile = (SignedLicenseFile)e.Element;

                    // Matching is by reference to the SignedLicenseFile. Each match has its view
                    // model disposed first, so it stops listening to that license before it leaves
                    // the list.
                    for (int indexLicenseDeleted = 0; indexLicenseDeleted < SignedLicenceFiles.Count; indexLicenseDeleted++)
                    {
                        if (SignedLicenceFiles[indexLicenseDeleted].License == signedLicenseFile)
                        {
                            SignedLicenceFiles[indexLicenseDeleted].Dispose();
                            SignedLicenceFiles.RemoveAt(indexLicenseDeleted);
                        }
                    }
                }
            }));
        }
    }
}
