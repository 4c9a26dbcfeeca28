/*
 * Right is a component with no members of its own and is matched by Name in HasRight. Rights is a
 * static list holding Right components.
 */
using Concept.Model;

namespace Concept.Components
{
    [ConceptVisible(false)]
    [IntlConceptName("Concept.Components.RightsLibrary.Right", "Right")]
    [ConceptSmallImage(typeof(Right), "Images/Right16x16.png")]
    [ConceptLargeImage(typeof(Right), "Images/Right32x32.png")]
    public class Right : ConceptComponent
    {
    }

    [IntlConceptName("Concept.Components.RightsLibrary.Rights", "Rights")]
    [ConceptSmallImage(typeof(Rights), "Images/Rights16x16.png")]
    [ConceptLargeImage(typeof(Rights), "Images/Rights32x32.png")]
    public class Rights : ConceptStaticList<Right>
    {
    }
}
