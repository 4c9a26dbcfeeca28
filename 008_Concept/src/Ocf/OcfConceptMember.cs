#region

using System;
using System.ComponentModel;
using Concept.Model;
using Ocf;

#endregion

namespace Concept.Ocf
{
    /// <summary>
    /// A local image of one remote member: Definition is the member's name on the remote node, the
    /// node being the client of the member's Container. AskEvaluate queues the member on its
    /// connector; OcfThread then calls PerformEvaluate, which records a failure in HasError and
    /// LastError instead of throwing.
    /// </summary>
    public abstract class OcfConceptMember : ConceptComponent
    {
        bool _hasError;
        bool _forceUpdate;

        #region Properties

        /// <summary>
        /// Name of the remote member.
        /// </summary>
        public string Definition { get; set; }

        /// <summary>
        /// An inactive member is not queued by AskEvaluate.
        /// </summary>
        public bool IsActive { get; set; }

        public bool HasError
        {
            get { return _hasError; }
            private set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    DoPropertyChanged("HasError");
                }
            }
        }

        /// <summary>
        /// Message of the last failed evaluation or write; "LastError" is raised at every failure,
        /// after HasError is set.
        /// </summary>
        public string LastError { get; private set; }

        #endregion

        #region Méthodes

        /// <summary>
        /// Queues the member for reading on the connector of its container; hasPriority puts it in
        /// the priority queue. forceUpdate makes the next evaluation raise "LiveValue" even when the
        /// value is unchanged.
        /// </summary>
        public void AskEvaluate(bool force, bool hasPriority, bool forceUpdate)
        {
            if (!IsActive)
                return;

            var connector = FindConnector();
            if (connector != null)
            {
                if (forceUpdate)
                    _forceUpdate = true;
                connector.Read(this, force, hasPriority);
            }
        }

        /// <summary>
        /// Runs on OcfThread: reads or calls the remote member. Never throws.
        /// </summary>
        public abstract void PerformEvaluate();

        #endregion

        #region Protected

        /// <summary>
        /// Client of the member's container, or null (with the error recorded) when the connector
        /// is missing or not valid.
        /// </summary>
        protected IOcfClient GetValidClient()
        {
            var connector = FindConnector();
            if (connector == null)
                return null;

            if (!connector.IsValid(false))
            {
                SetError(connector.LastExceptionMessage);
                return null;
            }

            return ConceptOcfUtils.FindOcfClientFor(this);
        }

        /// <summary>
        /// Connector of the member's container, or null with the error recorded.
        /// </summary>
        protected OcfConnector FindConnector()
        {
            var connector = ConceptOcfUtils.FindConnectorFor(Container);
            if (connector == null)
                SetError(String.Format("{0} is not connected to an Ocf connector", Path));
            return connector;
        }

        /// <summary>
        /// Clears the error after a successful evaluation; true when "LiveValue" must be raised
        /// although the value did not change: forceUpdate was asked, or the value follows an error
        /// (which the watchers show in its place).
        /// </summary>
        protected bool SetEvaluated()
        {
            var forceUpdate = _forceUpdate || HasError;
            HasError = false;
            _forceUpdate = false;
            return forceUpdate;
        }

        /// <summary>
        /// Value of type T from the invariant-culture text of a remote value; null gives default(T).
        /// </summary>
        protected static T FromString<T>(string text)
        {
            if (text == null)
                return default(T);
            if (typeof(T) == typeof(string) || typeof(T) == typeof(object))
                return (T)(object)text;
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
        }

        /// <summary>
        /// Records a failed evaluation; a remote failure (OcfException) also makes the connector
        /// check its connection again, as OcfThread does after a failed write.
        /// </summary>
        protected void SetEvaluationError(Exception ex)
        {
            SetError(ex.Message);

            var connector = ConceptOcfUtils.FindConnectorFor(Container);
            if (ex is OcfException && connector != null)
                connector.IsValid(true);
        }

        protected void SetError(string message)
        {
            HasError = true;
            LastError = message;
            DoPropertyChanged("LastError");
        }

        #endregion
    }
}
