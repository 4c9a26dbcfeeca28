/*
 * Content control registered as the view for ValidationCheckInfosClient that rebuilds a bindable
 * list of InfosClientDataViewModel items each time its DataContext changes. The constructor
 * creates the collection and subscribes to DataContextChanged. The handler empties the list and
 * refills it only when the new context has a parent signed license file with creation data. The
 * same collection instance is kept and refilled, so bindings see item changes through
 * ObservableCollection rather than PropertyChanged.
 */
namespace Concept.Components.Wpf
{
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Controls;
	using Concept.Model;
	using System.ComponentModel;
    using Concept.Utils;

	[ConceptView(typeof(ValidationCheckInfosClient))]
	public class ValidationCheckInfosClientEditor : ContentControl , INotifyPropertyChanged
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="ValidationCheckInfosClientEditor"/> class.
		/// </summary>
		static ValidationCheckInfosClientEditor()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ValidationCheckInfosClientEditor), new FrameworkPropertyMetadata(typeof(ValidationCheckInfosClientEditor)));
		}

		public ValidationCheckInfosClientEditor()
		{
			// The collection is created before the handler is attached, so Clear in the handler
			// never meets a null collection.
			InfosClientDataViewModels = new System.Collections.ObjectModel.ObservableCollection<InfosClientDataViewModel>();
			DataContextChanged += new DependencyPropertyChangedEventHandler(ValidationCheckInfosClientEditor_DataContextChanged);
		}

		void ValidationCheckInfosClientEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Clearing first means a null or unrelated DataContext leaves an empty list rather
			// than stale rows.
			InfosClientDataViewModels.Clear();
			if (DataContext is ValidationCheckInfosClient)
			{
				ValidationCheckInfosClient actualValidationCheckInfosClient = (ValidationCheckInfosClient)DataContext;
				// If either the parent file or its creation data is null, the list stays empty
				// instead of throwing.
				if (actualValidationCheckInfosClient.ParentSignedLicenseFile != null && actualValidationCheckInfosClient.ParentSignedLicenseFile.LicenseCreationData != null)
				{
					foreach (InfosClientData infosClientData in actualValidationCheckInfosClient.ParentSignedLicenseFile.LicenseCreationData.InfosClientDatas)
					{
						// Every view model gets the same InfosClientDatasLinks collection from the
						// current context, paired with one InfosClientData.
						InfosClientDataViewModels.Add(new InfosClientDataViewModel(infosClientData,actualValidationCheckInfosClient.InfosClientDatasLinks));
					}
				}
			}
		}
		#endregion

		#region InfosClientDataViewModels


		private ObservableCollection<InfosClientDataViewModel> _infosClientDataViewModels;

		public const string InfosClientDataViewModelsPropertyName = "InfosClientDataViewModels";

		public ObservableCollection<InfosClientDataViewModel> InfosClientDataViewModels
		{
			get
			{
				return _infosClientDataViewModels;
			}

			set
			{
				// This reference check skips the notification when the same collection is assigned
				// again.
				if (_infosClientDataViewModels == value)
				{
					return;
				}

				_infosClientDataViewModels = value;
				DoPropertyChanged(InfosClientDataViewModelsPropertyName);
			}
		}
		#endregion
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void DoPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
