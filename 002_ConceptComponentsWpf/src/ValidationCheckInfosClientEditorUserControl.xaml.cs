/*
 * Rebuilds a list of view models each time the control's DataContext changes. There is one view
 * model for each client info entry in the license creation data, reached through the parent signed
 * license file of a ValidationCheckInfosClient. Each view model is built from one of those entries
 * together with that object's InfosClientDatasLinks. The list is exposed as a property that raises
 * PropertyChanged only when the collection instance is replaced. On each DataContext change the
 * existing collection is cleared and refilled, not replaced, so bindings keep the same instance.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Model;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Editeur des infos clients
    /// </summary>
    public partial class ValidationCheckInfosClientEditorUserControl : UserControl, INotifyPropertyChanged
    {
        #region Dépendences propreties

        /// <summary>
        /// Name passed to PropertyChanged when the collection property is assigned a different
        /// instance.
        /// </summary>
        public const string InfosClientDataViewModelsPropertyName = "InfosClientDataViewModels";

        private ObservableCollection<InfosClientDataViewModel> _infosClientDataViewModels;

        #endregion

        #region Constructeur

        public ValidationCheckInfosClientEditorUserControl()
        {
            InitializeComponent();

            // Created before the DataContextChanged subscription, so the handler always has a
            // collection to clear.
            InfosClientDataViewModels = new ObservableCollection<InfosClientDataViewModel>();
            DataContextChanged += ValidationCheckInfosClientEditor_DataContextChanged;
        }
        #endregion

        #region Evenements

        /// <summary>
        /// appelé lors du changement de DataContext
        /// </summary>
        private void ValidationCheckInfosClientEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clearing first means any DataContext that is not a ValidationCheckInfosClient,
            // including null, leaves the list empty.
            InfosClientDataViewModels.Clear();
            if (DataContext is ValidationCheckInfosClient)
            {
                var validationCheckInfosClient = (ValidationCheckInfosClient)DataContext;
                // Without a parent license file or its creation data, the list stays empty.
                if (validationCheckInfosClient.ParentSignedLicenseFile != null
                    && validationCheckInfosClient.ParentSignedLicenseFile.LicenseCreationData != null)
                {
                    // Récupération des ViewModels des infos client de la création de la license d'origine
                    foreach (var item in validationCheckInfosClient.ParentSignedLicenseFile.LicenseCreationData.InfosClientDatas)
                    {
                        // Every view model receives the same links collection taken from the
                        // current DataContext.
                        InfosClientDataViewModels.Add(new InfosClientDataViewModel(item, validationCheckInfosClient.InfosClientDatasLinks));
                    }
                }
            }
        }

        #endregion

        #region Public propreties

        /// <summary>
        /// Donnée de la licence d'origine
        /// </summary>
        public ObservableCollection<InfosClientDataViewModel> InfosClientDataViewModels
        {
            get { return _infosClientDataViewModels; }
            set
            {
                // Assigning the instance already held raises no notification.
                if (_infosClientDataViewModels != value)
                {
                    _infosClientDataViewModels = value;
                    DoPropertyChanged(InfosClientDataViewModelsPropertyName);
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only replacing the collection goes through here; items added or removed are reported by
        /// the ObservableCollection's own change events.
        /// </summary>
        private void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
