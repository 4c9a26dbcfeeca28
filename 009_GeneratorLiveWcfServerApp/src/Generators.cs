/*
 * Dynamic list of generators whose __xml__ property lets clients read the list as text or reload
 * it from XML.
 */
using Concept.Model;
using Concept.Utils;
using Ocf;

namespace GeneratorLiveWcfServerApp
{
    public class Generators : ConceptDynamicList<Generator>
    {
        [Invocable]
        public string __xml__
        {
            get { return ToString(); }

            // Reads the XML through all plugin factories. If any message is collected, the setter
            // throws and includes the message text.
            set
            {
                var store = new XmlDataStore();
                store.Xml = value;
                var msgs = new MessageCollection();

                ReadFrom(store, PluginClassManager.AllFactories, msgs);

                if (msgs.Count > 0)
                {
                    throw new System.Exception("Could not load xml : " + msgs.Text);
                }
            }
        }
    }
}
