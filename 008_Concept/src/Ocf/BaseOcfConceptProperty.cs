#region

using System;

#endregion

namespace Concept.Ocf
{
    /// <summary>
    /// A remote property: read by PerformEvaluate, written by PerformSetValue from its live value as
    /// invariant-culture text.
    /// </summary>
    public abstract class BaseOcfConceptProperty : OcfConceptMember
    {
        #region Méthodes

        /// <summary>
        /// Sets the live value from its invariant-culture text (null gives the default value).
        /// </summary>
        public abstract void LiveFromString(string value);

        /// <summary>
        /// Invariant-culture text of the live value, as written to the remote property.
        /// </summary>
        public abstract string LiveToString();

        /// <summary>
        /// Queues the live value for writing on the connector of the container.
        /// </summary>
        public void AskSetValue()
        {
            var connector = FindConnector();
            if (connector != null)
                connector.Write(this);
        }

        /// <summary>
        /// Runs on OcfThread: writes the live value. Returns false, with the error recorded, when
        /// the write fails. Never throws.
        /// </summary>
        public bool PerformSetValue()
        {
            try
            {
                var client = GetValidClient();
                if (client == null)
                    return false;

                client.SetValue(Definition, LiveToString());
                SetEvaluated();
                return true;
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
                return false;
            }
        }

        public override void PerformEvaluate()
        {
            try
            {
                var client = GetValidClient();
                if (client == null)
                    return;

                var value = client.Evaluate(Definition);
                var forceUpdate = SetEvaluated();
                var previous = LiveToString();
                LiveFromString(value);
                // LiveFromString raises "LiveValue" only on a change.
                if (forceUpdate && LiveToString() == previous)
                    DoPropertyChanged("LiveValue");
            }
            catch (Exception ex)
            {
                SetEvaluationError(ex);
            }
        }

        #endregion
    }
}
