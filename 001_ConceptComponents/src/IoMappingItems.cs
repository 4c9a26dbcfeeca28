/*
 * Writes mapping items into numbered child nodes and reads them back, re-linking each item to its
 * factory by a stored path. On load the "Factory" path is resolved against the IoTechnologies of
 * the owning IoConfiguration. A path without a backslash is rewritten to point into a simulation
 * technology, which is added if missing.
 */
using System;
using System.Globalization;
using Concept.Utils;
using Concept.Model;
using IntlText = Concept.Utils.IntlText;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    [ConceptSmallImage(typeof(IoMappingItems), "Images/Mapping16x16.png")]
    [ConceptLargeImage(typeof(IoMappingItems), "Images/Mapping32x32.png")]
    public class IoMappingItems : ConceptStaticList<IoMappingItem>
    {
        /// <summary>
        /// Writes to this instance.
        /// </summary>
        /// <param name="node">The node.</param>
        public override void WriteTo(IDataStoreNode node)
        {
            // Clearing first drops item nodes left by an earlier, longer list, so only "Item0" to
            // "Item{Count-1}" remain.
            node.Clear();
            node.WriteInt("Count", Count);
            int i = 0;
            foreach (var item in this)
            {
                // Invariant culture keeps the node name, such as "Item10", the same in every
                // locale.
                var itemNode = node.GetNode("Item" + i.ToString(CultureInfo.InvariantCulture), true);
                // The display name is the technology name, a backslash and the factory name, the
                // same form later passed to Find; an item with no valid link writes no "Factory"
                // value.
                if (item.IoFactoryLink.ValidReference)
                    itemNode.WriteString("Factory", item.IoFactoryLink.Reference.DisplayName.ToString());
                itemNode.WriteString("Name", item.Name);
                // IoMappingItem.WriteTo writes only its mapping component, so an item without one
                // leaves "Data" empty.
                item.WriteTo(itemNode.GetNode("Data", true));
                i++;
            }
        }

        /// <summary>
        /// Reads from.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="factories">The factories.</param>
        /// <param name="messageCollector">The message collector.</param>
        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // Subclasses can call ReadFromWithoutClear directly to append items instead of
            // replacing them.
            Clear();
            ReadFromWithoutClear(node, factories, messageCollector);
        }

        /// <summary>
        /// Reads from without clear.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="factories">The factories.</param>
        /// <param name="messageCollector">The message collector.</param>
        protected void ReadFromWithoutClear(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // A missing "Count" reads as 0, so nothing is loaded.
            int count = node.ReadInt("Count", 0, messageCollector);
            for (int i = 0; i < count; i++)
            {
                // false means the node is not created; a missing item is reported and the loop
                // moves on.
                var itemNode = node.GetNode("Item" + i.ToString(CultureInfo.InvariantCulture), false);
                if (itemNode != null)
                {
                    // The item joins the list before its factory is checked.
                    var item = AddNewElement() as IoMappingItem;
                    var factoryPath = itemNode.ReadString("Factory", "", messageCollector);
                    if (factoryPath != "")
                    {
                        var configuration = Container as IoConfiguration;
                        // Check for IoMapping in the case of updating older file version
                        if (!factoryPath.Contains("\\"))
                        {
                            // A path with no backslash is the older format; a simulation
                            // technology named "IoSimulation" is added once if absent.
                            if (configuration.IoTechnologies.Find("IoSimulation") == null)
                            {
                                var newSimulation = new IoTechnologySimulation {Name = "IoSimulation"};
                                configuration.IoTechnologies.Add(newSimulation);
                            }

                            factoryPath = factoryPath.Replace("IoMappingNullItem", "");
                            // Example: "IoMappingNullItemX" becomes "X" and then
                            // "IoSimulation\SimulationX".
                            factoryPath = "IoSimulation\\Simulation" + factoryPath;
                        }
                        if (item!=null)
                        {
                            // Linking comes before ReadFrom because IoMappingItem reads only into
                            // an existing mapping component, which it creates from the linked
                            // factory when the link changes; an unknown path sets a null
                            // reference.
                            item.IoFactoryLink.Reference = configuration.IoTechnologies.Find(factoryPath) as BaseIoTechnologyFactory;
                            item.Name = itemNode.ReadString("Name", "", messageCollector);
                            var dataNode = itemNode.GetNode("Data", false);
                            if (dataNode != null)
                                item.ReadFrom(dataNode, factories, messageCollector);
                            else if (messageCollector != null)
                                messageCollector.Add(string.Format("Could not find data for object {0}", i));
                        }
                        else if (messageCollector != null)
                            messageCollector.Add(string.Format("Could not create object {0} with factory {1}", i, factoryPath));
                    }
                    else
                    {
                        if (messageCollector != null)
                        {
                            // Without a collector the item stays in the list with no factory.
                            Remove(item);
                            messageCollector.Add(string.Format("Could not find factory for object {0}", i));
                        }
                    }
                }
                else if (messageCollector != null)
                    messageCollector.Add(string.Format("Could not find object {0}", i));
            }
        }
    }
}
