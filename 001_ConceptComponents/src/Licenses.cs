/*
 * Root element for license settings; it auto-creates one BaseLicenseParameters object and shows it
 * as its child sequence.
 */
using System.Collections.Generic;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    [ConceptRoot(true)]
    [IntlConceptName("Concept.Components.Licenses.Name", "Licenses")]
    [ConceptSmallImage(typeof(Licenses), "Images/Licenses16x16.png")]
    [ConceptLargeImage(typeof(Licenses), "Images/Licenses64x64.png")]
    public class Licenses : ConceptComponent, IChildrenView
    {
        [ConceptAutoCreate]
        public BaseLicenseParameters BaseLicenseParameters { get; set; }

        #region IChildrenView overrides

        public IEnumerable<ConceptElement> Children
        {
            get
            {
                // BaseLicenseParameters itself serves as the enumerable of children.
                return BaseLicenseParameters;
            }
        }

        #endregion
    }
}
