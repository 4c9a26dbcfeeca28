/*
 * Base for a condition whose Validate reports whether it is met right now.
 */
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    [ConceptVisible(true)]
    public abstract class ValidationCheck : ConceptComponent
    {
        public abstract ValidationCheckState Validate();
    }
}
