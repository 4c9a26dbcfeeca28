/*
 * Navigation page that lists the signed license files held by LicenseRepository.Instance and lets
 * the user add, remove and export license data. The view-model list is built on Loaded and dropped
 * on Unloaded. While it exists, the page mirrors the repository's add and remove events into the
 * list through ConceptUtilsWpfUtils.BeginInvoke. Neither the add nor the remove command edits
 * SignedLicenceFiles directly; they only copy or delete files in the repository's license
 * directory. Property notifications are raised on the dispatcher thread, so bindings can be
 * updated from other callers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Concept.Model.Wpf;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace Concept.Components.Wpf
{
	public class ConceptSignedLicenseFilesView : NavigationControlItem, INotifyPropertyChanged		
	{
        static ConceptSignedLicenseFilesView()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptSignedLicenseFilesView), new FrameworkPropertyMetadata(typeof(ConceptSignedLicenseFilesView)));
        }

		public ConceptSignedLicenseFilesView()
			: base()
		{
			// Building on Loaded and clearing on Unloaded ties the repository subscription to the
			// time the page is loaded, and a reload rebuilds from the repository's current
			// contents.
			Loaded += (sender, e) => InitializeLicencesViewModels();
			Unloaded += (sender, e) => FinalizeLicencesViewModels();			
		}

		/// <summary>
		/// These strings are sent as PropertyChanged names, so they must match the property names
		/// for bindings to refresh.
		/// </summary>
		public const string SignedLicenceFilesPropertyName = "SignedLicenceFiles";
		public const string SelectedLicenseViewModelPropertyName = "SelectedLicenseViewModel";

		private ObservableCollection<SignedLicenseFileViewModel> _signedLicenceFiles;
		public ObservableCollection<SignedLicenseFileViewModel> SignedLicenceFiles
		{
			get
			{
				return _signedLicenceFiles;
			}

			set
			{
				// Assigning the same instance is ignored, so no redundant notification reaches the
				// bindings.
				if (_signedLicenceFiles == value)
				{
					return;
				}

				_signedLicenceFiles = value;
				DoPropertyChanged(SignedLicenceFilesPropertyName);
			}
		}        

        private SignedLicenseFileViewModel _selectedLicenseViewModel;
        public SignedLicenseFileViewModel SelectedLicenseViewModel
        {
            get
            {
                return _selectedLicenseViewModel;
            }

            set
            {
                if (_selectedLicenseViewModel == value)
                {
                    return;
                }

                _selectedLicenseViewModel = value;
                DoPropertyChanged(SelectedLicenseViewModelPropertyName);
            }
        }

        /// <summary>
        /// Created lazily on first access, so every binding shares one command instance with a
        /// single Executed handler.
        /// </summary>
        private WpfCommand _commandLicenseCreationData;
        public WpfCommand CommandLicenseCreationData
        {
            get
            {
                if (_commandLicenseCreationData == null)
                {
                    _commandLicenseCreationData = new WpfCommand();
                    _commandLicenseCreationData.Executed += (sender, e) => ShowSaveLicenseCreationDataAsDialog();                        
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
                    _commandAdd.Executed += (sender, e) => AddLicense();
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
                    _commandRemove.Executed += (sender, e) => RemoveLicense();
                    // Remove is offered only while a license is selected; RemoveLicense relies on
                    // this because it dereferences SelectedLicenseViewModel without a check.
                    _commandRemove.CanExecuteChecking += (sender, e) => e.CanExecute = SelectedLicenseViewModel != null;                    
                }

                return _commandRemove;
            }
        }

        private void AddLicense()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "License (*.lic)|*.lic";
            // Copies the chosen file into the license directory under its own file name and
            // overwrites any file with the same name. Cancelling the dialog does nothing.
            if (dialog.ShowDialog() == true)
                System.IO.File.Copy(dialog.FileName, System.IO.Path.Combine(LicenseRepository.Instance.LicenseDirectory, System.IO.Path.GetFileName(dialog.FileName)), true);
        }

        private void RemoveLicense()
        {
            // The path is rebuilt from the license name with the extension set to .lic. For
            // example, "Pro" in directory D gives D\Pro.lic. A name such as "a.b" has its last
            // segment replaced, which gives a.lic. A missing file is simply skipped.
            string licenseFilePath = System.IO.Path.Combine(LicenseRepository.Instance.LicenseDirectory, System.IO.Path.ChangeExtension(SelectedLicenseViewModel.License.LicenseNameThreadShared, ".lic"));
            if (System.IO.File.Exists(licenseFilePath))
                System.IO.File.Delete(licenseFilePath);
        }

        private void ShowSaveLicenseCreationDataAsDialog()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Concept File (*.cxml)|*.cxml";
            string fileName;
            // Export runs only when the dialog is confirmed; the chosen path is handed to the
            // repository to write.
            if (dialog.ShowDialog() == true)
            {
                fileName = dialog.FileName;
                LicenseRepository.Instance.ExportLicenseCreationData(fileName);
            }
        }

        private void InitializeLicencesViewModels()
        {
            // The null check keeps repeated Loaded events from adding the entries twice or
            // subscribing a second handler.
            if (SignedLicenceFiles == null)
            {
                SignedLicenceFiles = new ObservableCollection<SignedLicenseFileViewModel>();

                foreach (SignedLicenseFile signedLicense in LicenseRepository.Instance.SignedLicenseFiles)
                    SignedLicenceFiles.Add(new SignedLicenseFileViewModel(signedLicense));

                LicenseRepository.Instance.SignedLicenseFilesCollectionChanged += Instance_SignedLicenseFilesCollectionChanged;
            }
        }

        private void FinalizeLicencesViewModels()
        {
            if (SignedLicenceFiles != null)
            {
                // Clearing the list here also means the next Loaded rebuilds it instead of reusing
                // stale entries.
                SignedLicenceFiles = null;

                LicenseRepository.Instance.SignedLicenseFilesCollectionChanged -= Instance_SignedLicenseFilesCollectionChanged;
            }
        }

        void Instance_SignedLicenseFilesCollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            // The list is changed inside BeginInvoke, so the update runs through the dispatcher
            // rather than on the thread that raised the event.
            ConceptUtilsWpfUtils.BeginInvoke(() =>
            {
                if (e.Action == CollectionChangeAction.Add)
                    SignedLicenceFiles.Add(new SignedLicenseFileViewModel((SignedLicenseFile)e.Element));

                if (e.Action == CollectionChangeAction.Remove)
                {
                    SignedLicenseFile signedLicenseFile = (SignedLicenseFile)e.Element;
                    // Entries are matched with == against the wrapped SignedLicenseFile. A match
                    // is disposed before it is removed.
                    for (int i = 0; i < SignedLicenceFiles.Count; i++)
                    {
                        if (SignedLicenceFiles[i].License == signedLicenseFile)
                        {
                            SignedLicenceFiles[i].Dispose();
                            SignedLicenceFiles.RemoveAt(i);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Title and category are IntlText values made of a lookup key and an English fallback for
        /// the navigation menu.
        /// </summary>
        public override IntlText NavigationMenuTitle
        {
            get { return new IntlText("Concept.Components.Wpf.ConceptSignedLicenseFilesView.NavigationControl.MenuTitle", "Licenses"); }
        }

        public override IntlText NavigationMenuCategory
        {
            get { return new IntlText("Concept.Utils.Wpf.NavigationControl.Category.General,", "General"); }
        }        

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers run at once when already on the dispatcher thread and are queued through
        /// BeginInvoke otherwise. With no current Application or Dispatcher, no notification is
        /// raised at all.
        /// </summary>
        protected void DoPropertyChanged(string propertyName)
        {
            Action action = () =>
                {
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                };
            
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                    action();
                else
                    ConceptUtilsWpfUtils.BeginInvoke(action);
            }
        }
	}
}
