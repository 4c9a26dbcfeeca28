/*
 * Wraps one InfosClientData item for WPF binding, exposing its Name and Value read-only, plus an
 * IsUsed flag telling whether the item is among a shared multiple link's references. The
 * constructor seeds IsUsed from the link. CommandUseInfoClient toggles that membership, adding or
 * removing the item and updating IsUsed, which raises PropertyChanged so bound views refresh.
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

        public InfosClientDataViewModel(InfosClientData infoClientData,
            ConceptMultipleLink<InfosClientData> infoClientDatasLinks)
        {
            InfosClientData = infoClientData;
            InfoClientDatasLinks = infoClientDatasLinks;
            // Initial state mirrors the link, so an item already referenced starts as used.
            IsUsed = InfoClientDatasLinks.References.Contains(InfosClientData);
        }
        private InfosClientData InfosClientData { get; set; }
        private ConceptMultipleLink<InfosClientData> InfoClientDatasLinks { get; set; }


        #region public Name
        public string Name
        {
            get { return InfosClientData.Name; }
        }
        #endregion

        #region public Value
        public string Value
        {
            get { return InfosClientData.Value; }
        }
        #endregion

        #region public IsUsed

        public bool IsUsed
        {
            get { return _isUsed; }
            set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (_isUsed == value)
                    return;
                _isUsed = value;
                DoPropertyChanged(IsUsedPropertyName);
            }
        }
        #endregion
        
        #region CommandUseInfoClient
        public WpfCommand CommandUseInfoClient
        {
            get
            {
                // Created lazily once, so the Executed handler is attached only a single time
                // however often bindings read this property.
                if (_commandUseInfoClient == null)
                {
                    _commandUseInfoClient = new WpfCommand();
                    _commandUseInfoClient.Executed += (sender, e) =>
                        {
                            // The toggle checks the link's actual references rather than _isUsed.
                            // If the link changed elsewhere, the command still follows its current
                            // contents.
                            if (InfoClientDatasLinks.References.Contains(InfosClientData))
                            {
                                IsUsed = false;
                                InfoClientDatasLinks.RemoveRepository(InfosClientData);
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
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void DoPropertyChanged(string propertyName)
        {
            // No subscribers means no handler to call, so the event is only raised when one
            // exists.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
