using System;
using System.Collections.Generic;

namespace Concept.Utils
{
    /// <summary>
    /// Represents an object able to collect warnings.
    /// </summary>
    public interface IWarningCollector
    {
        /// <summary>
        /// Adds a warning to this collector.
        /// </summary>
        /// <param name="sender">Object raising the warning.</param>
        /// <param name="message">Reason of this warning.</param>
        /// <param name="severity">Severity of the warning.</param>
        /// <param name="resolutionCallBack">Method to call when this warning is resolved.</param>
        void Add(String sender, String message, WarningSeverity severity, EventHandler resolutionCallBack);

        /// <summary>
        /// Gets a list of <see cref="WarningItem"/> currently are in this collector.
        /// </summary>
        /// <value>A list of <see cref="WarningItem"/> currently are in this collector.</value>
        IEnumerable<WarningItem> Warnings { get; }
    }
}
