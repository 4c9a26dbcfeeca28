/*
 * Serializable Concept component that points at one member of a remote Ocf client through OcfPath,
 * a backslash-separated path. After deserialization it finds the connector whose client name
 * matches the first segment, and also Namespace when that is set. It then creates or reuses
 * containers for the middle segments under that connector's container and has the subclass create
 * the property for the last segment. Evaluation requests are passed to the subclass's OcfMember.
 * "Value" change notifications are always raised when NotifyOnUpdate is set, and otherwise only
 * after an explicit evaluation request.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Concept.Model;
using Concept.Utils;
using Ocf;

#endregion

namespace Concept.Ocf
{
    [ConceptVisible(true)]
    public abstract class OcfInfoItem : ConceptComponent, INotifyPropertyChanged
    {
        ConceptContainer _container;
        /// <summary>
        /// Lets the next DoPropertyValueChanged raise "Value" even when NotifyOnUpdate is off; it
        /// is cleared once raised.
        /// </summary>
        bool _evaluationAsked;
        string _ocfPath;

        #region Propriétés

        public abstract MemberType MemberType { get; }

        #endregion

        #region Serialization

        /// <summary>
        /// The setter also notifies DisplayOcfPath, because the default display text is the path
        /// itself.
        /// </summary>
        [ConceptSerialized]
        public string OcfPath
        {
            get { return _ocfPath; }
            protected set
            {
                if (_ocfPath != value)
                {
                    _ocfPath = value;
                    DoPropertyChanged("OcfPath");
                    DoPropertyChanged("DisplayOcfPath");
                }
            }
        }

        [ConceptSerialized]
        public string Namespace { get; set; }

        public virtual string DisplayOcfPath
        {
            get { return OcfPath; }
        }

        /// <summary>
        /// Path of the owning container, recorded when the hierarchy is built.
        /// </summary>
        public string OwnerPath { get; private set; }

        #endregion

        #region Méthodes

        public virtual void AskEvaluate()
        {
            AskEvaluate(false);
        }

        /// <summary>
        /// Does nothing while inactive. The flag first takes forceUpdate and, when NotifyOnUpdate
        /// is off, is then forced to true so the next update is reported.
        /// </summary>
        public void AskEvaluate(bool forceUpdate)
        {
            if (IsActive)
            {
                _evaluationAsked = forceUpdate;

                //On sollicite l'évaluation
                OcfMember.AskEvaluate(false, false, forceUpdate);

                //Some componenent subscribe the PropertyChanged event but doesn't use the value : in this case if the value returned by the OCF protocol doesn't change then the property changed is never evaluated, and the Ocf call never feed back (after a long timeout) to the component.
                if (!NotifyOnUpdate)
                    _evaluationAsked = true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads as false when there is no member; setting it without a member throws
        /// NotSupportedException.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (OcfMember != null) return OcfMember.IsActive;
                return false;
            }
            set
            {
                if (OcfMember != null)
                    OcfMember.IsActive = value;
                else
                    throw new NotSupportedException("The OcfInfoItem is not connected to an OcfMember.");
            }
        }

        /// <summary>
        /// Set by CreateHierachy to the registered connection whose client is the matching
        /// connector's client.
        /// </summary>
        public OcfConnection OcfConnection { get; private set; }

        #region HasError

        bool _hasError;

        public bool HasError
        {
            get { return _hasError; }
            protected set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    DoPropertyChanged("HasError");
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// If the hierarchy cannot be built, the item removes itself from its container and
        /// rethrows with its OcfPath and only the cause's message.
        /// </summary>
        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            base.ReadFrom(node, factories, messageCollector);
            try
            {
                CreateHierachy();
            }
            catch (Exception ex)
            {
                if (Container != null)
                    Container.Remove(this);

                throw new Exception(
                    Intl.Format("Concep.Ocf.OcfInfoItem.UnableToDeserialize",
                        "The ocfInfoItem \"{0}\" could not be deserialized (cause : {1})", OcfPath, ex.Message));
            }
        }

        #region Hirarchy creation

        /// <summary>
        /// Each Extract call moves the leading segment into subService and shortens path. For
        /// "Port\A\B\Speed", "Port" selects the connector, A and B become containers, and "Speed"
        /// is left in subService as the property name.
        /// </summary>
        protected void CreateHierachy()
        {
            var path = OcfPath;
            string subService = null;
            StringUtils.Extract(out subService, ref path, @"\");
            ConceptContainer portContainer = null;
            // The first connector whose client name matches wins; an empty Namespace accepts any
            // connector's namespace.
            foreach (OcfConnector connector in OcfRegistry.Connectors)
            {
                if (connector.OcfClient.Name == subService)
                {
                    if (string.IsNullOrEmpty(Namespace) || (connector.Namespace == Namespace))
                    {
                        portContainer = connector.Container;
                        OcfConnection = ConceptOcfUtils.FindConnection(connector.OcfClient);
                        break;
                    }
                }
            }

            {
                {
                    if (portContainer != null)
                    {
                        var name = OcfConnection.Name;
                        var rootContainer = portContainer;
                        ConceptContainer workingContainer = portContainer;
                        StringUtils.Extract(out subService, ref path, @"\");
                        // Existing children found by name are reused and missing ones are created
                        // as plain ConceptComponent. The loop ends with the last segment still in
                        // subService.
                        while (path != string.Empty)
                        {
                            workingContainer = rootContainer.Find(subService) as ConceptContainer;
                            if (workingContainer == null)
                            {
                                workingContainer = new ConceptComponent();
                                workingContainer.Name = subService;
                                rootContainer.Add(workingContainer);
                            }

                            rootContainer = workingContainer;
                            StringUtils.Extract(out subService, ref path, @"\");
                        }

                        _container = workingContainer;
                        OwnerPath = _container.Path;

                        //Creating the IOcfProperty if not already existing.
                        CreateProperty(_container, subService);

                        // With NotifyOnUpdate off, this raises "Value" only if an evaluation was
                        // already asked.
                        if (!NotifyOnUpdate)
                            DoPropertyValueChanged();
                    }
                    else
                        throw new OcfException("The root connection could not be found.");
                }
            }
        }

        /// <summary>
        /// Replaces only the first segment with the current connection name: "Old\A\Speed" with
        /// connection "New" becomes "New\A\Speed". Throws when no connection is set.
        /// </summary>
        public void UpdateConnectionName()
        {
            string head = null;
            if (OcfConnection != null)
            {
                var tail = OcfPath;
                StringUtils.Extract(out head, ref tail, @"\");
                OcfPath = OcfConnection.Name + @"\" + tail;
            }
            else
            {
                throw new NotSupportedException("OcfInfoItem has no connection defined");
            }
        }

        /// <summary>
        /// The subclass creates or binds the member named by the last path segment inside the
        /// owning container.
        /// </summary>
        protected abstract void CreateProperty(ConceptContainer container, string name);

        #endregion

        #region Méthodes

        [ConceptDefaultValue(true)]
        public bool NotifyOnUpdate { get; set; }

        /// <summary>
        /// Raises "Value" and clears the request flag, so an explicit request yields one
        /// notification.
        /// </summary>
        protected void DoPropertyValueChanged()
        {
            if (NotifyOnUpdate || _evaluationAsked)
            {
                DoPropertyChanged("Value");
                _evaluationAsked = false;
            }
        }

        #endregion  Méthodes

        public abstract OcfConceptMember OcfMember { get; }
    }
}
