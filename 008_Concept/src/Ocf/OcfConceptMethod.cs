#region

using System;

#endregion

namespace Concept.Ocf
{
    /// <summary>
    /// A remote method called with Args; its result (default(T) for void or null) is the live value.
    /// Each completed call raises "LiveValue", since a call is an event even when its result
    /// repeats.
    /// </summary>
    public class OcfConceptMethod<T> : OcfConceptMember
    {
        #region Properties

        /// <summary>
        /// Arguments of the next call; the instance set is the one returned.
        /// </summary>
        public object[] Args { get; set; }

        public T LiveValue { get; private set; }

        #endregion

        #region OcfConceptMember

        public override void PerformEvaluate()
        {
            try
            {
                var client = GetValidClient();
                if (client == null)
                    return;

                var value = client.Evaluate(Definition, Args);
                SetEvaluated();
                LiveValue = FromString<T>(value);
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
