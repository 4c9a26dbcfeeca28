using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    /// <summary>
    /// Dynamic list of users that builds each stored element from the factory named in its
    /// "Factory" entry. If that entry is absent or empty, it creates a ConceptUser.
    /// </summary>
    [IntlConceptName("Concept.Components.Users.Name", "Users")]
    [ConceptSmallImage(typeof(Users), "Images/Users16x16.png")]
    [ConceptLargeImage(typeof(Users), "Images/Users32x32.png")]
    public class Users : ConceptDynamicList<BaseUser>
    {
        protected override ConceptElement CreateObject(Utils.IDataStoreNode node, Model.ConceptFactories factories, Utils.IMessageCollector messageCollector, int index)
        {
            // The empty default makes a missing entry take the ConceptUser fallback.
            var factoryName = node.ReadString("Factory", "", messageCollector);
            if (factoryName != "")
                return PluginClassManager.AllFactories.CreateObject(factoryName);

            return new ConceptUser();
        }
    }
}
