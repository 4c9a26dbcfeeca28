/*
 * Dynamic list of validation checks attached to a signed license. Its Validate runs every entry
 * and fails if any entry reports invalid.
 */
using Concept.Model;
namespace Concept.Components
{
    [IntlConceptName("Concept.Components.ValidationChecks.Name", "Validation Checks")]
    [ConceptSmallImage(typeof(ValidationChecks), "Images/ValidationChecks16x16.png")]
    [ConceptLargeImage(typeof(ValidationChecks), "Images/ValidationChecks32x32.png")]
    public class ValidationChecks : ConceptDynamicList<ValidationCheck>
    {
    }
}
