/*
 * Abstract base for IO technologies; subclasses declare auto-created factory properties.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using Concept.Utils;
using Concept.Model;
using IntlText = Concept.Utils.IntlText;

namespace Concept.Components
{
    [ConceptVisible(true)]
    public abstract class IoTechnology : ConceptComponent, IChildrenView
    {
        #region Implementation of IChildrenView

        /// <summary>
        /// Gets the sub elements.
        /// </summary>
        /// <value>The sub elements.</value>
        IEnumerable<ConceptElement> IChildrenView.Children
        {
            get
            {
                // The children view yields nothing, so views list no sub elements.
                yield break;
            }
        }
        #endregion
    }
}
