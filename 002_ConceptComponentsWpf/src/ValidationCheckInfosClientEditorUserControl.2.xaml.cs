/*
 * Keeps a bindable list of view models, one per client data entry in the license creation data
 * reachable from the control's DataContext. The list is rebuilt every time the DataContext
 * changes. The list instance is created once in the constructor and then cleared and refilled in
 * place, so anything bound to it keeps seeing the same collection. Assigning a different
 * collection raises PropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Logica di interazione per ValidationCheckDatasInfosClientEditorUserControl.xaml
    /// </summary>
    public partial class ValidationCheckInfosClientEditorUserControl : UserControl, INotifyPropertyChanged
    {
        public const string InfosClientDataViewModelsPropertyName = "InfosClientDataViewModels";

        private ObservableCollection<InfosClientDataViewModel> _infosClientDataViewModels = null;

        public ValidationCheckInfosClientEditorUserControl()
        {
            this.InitializeComponent();

            // Assigned through the property, so it raises PropertyChanged before the
            // DataContextChanged handler is attached.
            InfosClientDataViewModels = new ObservableCollection<InfosClientDataViewModel>();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ValidationCheckInfosClientEditor_DataContextChanged);
        }

        private void ValidationCheckInfosClientEditor_DataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Clearing comes first, so a DataContext that is null or of another type leaves the
            // list empty rather than stale.
            InfosClientDataViewModels.Clear();

            if (this.DataContext is ValidationCheckInfosClient)
            {
                ValidationCheckInfosClient nValidationCheckInfosClient = (ValidationCheckInfosClient)this.DataContext;

                // Both links of the chain are checked; if either is null, no entries are added and
                // the list stays empty.
                if (nValidationCheckInfosClient.ParentSignedLicenseFile != null &&
                    nValidationCheckInfosClient.ParentSignedLicenseFile.LicenseCreationData != null)
                {
                    foreach (InfosClientData lInfosClientData in nValidationCheckInfosClient.ParentSignedLicenseFile.LicenseCreationData.InfosClientDatas)
                    {
                        // Every view model gets its own entry plus the same InfosClientDatasLinks
                        // object from the validation check.
                        InfosClientDataViewModels.Add(new InfosClientDataViewModel(
                            lInfosClientData,
                            nValidationCheckInfosClient.InfosClientDatasLinks));
                    }
                }
            }
        }

        /// <summary>
        /// Sets and gets the InfosClientDataViewModels property.
        /// Changes to that property's value raise the InfosClientDataViewModels changed event.
        /// </summary>
        public ObservableCollection<InfosClientDataViewModel> InfosClientDataViewModels
        {
            get
            {
                return _infosClientDataViewModels;
            }

            set
            {
                // Reference comparison: assigning the same collection again raises no event.
                if (_infosClientDataViewModels != value)
                {
                    _infosClientDataViewModels = value;
                    this.DoPropertyChanged(InfosClientDataViewModelsPropertyName);
                }
            }
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void DoPropertyChanged(string propertyName)
        {
            // With no handler attached, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
