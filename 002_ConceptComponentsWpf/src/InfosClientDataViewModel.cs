/*
 * Wraps one InfosClientData item for binding, exposing its name and value read-only plus an IsUsed
 * flag that mirrors whether the item is among a multiple link's references. The flag is read from
 * the link once at construction. After that, only the toggle command updates both the flag and the
 * link. A change notification is raised only when the flag's value actually differs.
 */
using System.ComponentModel;
using System.Linq;
using Concept.Model;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
	public class InfosClientDataViewModel : INotifyPropertyChanged
	{
		public const string IsUsedPropertyName = "IsUsed";

		private bool _isUsed;
		private WpfCommand _commandUseInfoClient;

		public InfosClientDataViewModel(InfosClientData infoClientData, ConceptMultipleLink<InfosClientData> infoClientDatasLinks)
		{
			InfosClientData = infoClientData;
			InfoClientDatasLinks = infoClientDatasLinks;
			IsUsed = InfoClientDatasLinks.References.Contains(InfosClientData);
		}

		private InfosClientData InfosClientData { get; set; }

		private ConceptMultipleLink<InfosClientData> InfoClientDatasLinks { get; set; }

		public string Name
		{
			get { return InfosClientData.Name; }
		}

		public string Value
		{
			get { return InfosClientData.Value; }
		}

		public bool IsUsed
		{
			get { return _isUsed; }
			set
			{
				if (_isUsed != value)
				{
					_isUsed = value;
					DoPropertyChanged(IsUsedPropertyName);
				}
			}
		}

		public WpfCommand CommandUseInfoClient
		{
			get
			{
				// The command is created on first read and reused, so its handler is attached only
				// once.
				if (_commandUseInfoClient == null)
				{
					_commandUseInfoClient = new WpfCommand();
					// The toggle tests the link itself rather than IsUsed, so a stale flag is
					// corrected. For example, an item already referenced is removed and IsUsed
					// becomes false.
					_commandUseInfoClient.Executed += (sender, e) =>
													  {
														  if (InfoClientDatasLinks.References.Contains(InfosClientData))
														  {
															  IsUsed = false;
															  InfoClientDatasLinks.RemoveReference(InfosClientData);
														  }
														  else
														  {
															  IsUsed = true;
															  InfoClientDatasLinks.AddReference(InfosClientData);
														  }
													  };
				}
				return _commandUseInfoClient;
			}
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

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
