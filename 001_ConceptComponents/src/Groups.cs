/*
 * Dynamic list of user groups that builds each stored element from the factory named in its
 * "Factory" entry. If that entry is missing or empty, it creates a ConceptUserGroup instead.
 */
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    [IntlConceptName("Concept.Components.Groups.Name", "Groups")]
    [ConceptLargeImage(typeof(Groups), "Images/Group32x32.png")]
    public class Groups : ConceptDynamicList<BaseUserGroup>
    {
        protected override ConceptElement CreateObject(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, int index)
        {
            // An empty default lets a missing entry fall through to the ConceptUserGroup branch.
            var factoryName = node.ReadString("Factory", "", messageCollector);
            if (factoryName != "")
                return PluginClassManager.AllFactories.CreateObject(factoryName);

            return new ConceptUserGroup();
        }
    }
}
