using System.Collections.Generic;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    [ConceptVisible(false)]
    public class IoMappingItem : ConceptComponent, IChildrenView
    {
        /// <summary>
        /// The _last io factory
        /// </summary>
        BaseIoTechnologyFactory _lastIoFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="IoMappingItem"/> class.
        /// </summary>
        public IoMappingItem()
        {
            // Marks both the mapping payload and the factory link for serialization with the item.
            IoMappingComponent.Options |= ConceptOptions.Serialized;
            IoFactoryLink.Options |= ConceptOptions.Serialized;
            // Choosing a factory raises LinkChanged, whose handler creates the matching mapping
            // payload.
            IoFactoryLink.ElementLinked = true;
            IoFactoryLink.LinkChanged.Event += LinkChanged_Event;
        }

        /// <summary>
        /// Gets or sets the io factory link.
        /// </summary>
        /// <value>The io factory link.</value>
        [ConceptAutoCreate]
        public ConceptSingleLink<BaseIoTechnologyFactory> IoFactoryLink { get; protected set; }

        /// <summary>
        /// Gets or sets the io mapping component.
        /// </summary>
        /// <value>The io mapping component.</value>
        [ConceptAutoCreate]
        public ConceptDynamicComponent<IoMapping> IoMappingComponent { get; set; }

        /// <summary>
        /// Reads from.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="factories">The factories.</param>
        /// <param name="messageCollector">The message collector.</param>
        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // An item with no factory chosen yet has no payload, so it reads and writes nothing.
            if (IoMappingComponent.Component != null)
                ((ConceptElement)IoMappingComponent.Component).ReadFrom(node, factories, messageCollector);
        }

        /// <summary>
        /// Writes to.
        /// </summary>
        /// <param name="node">The node.</param>
        public override void WriteTo(IDataStoreNode node)
        {
            if (IoMappingComponent.Component != null)
                ((ConceptElement)IoMappingComponent.Component).WriteTo(node);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override ConceptElement Clone()
        {
            // The link is set before the payload. If resolving it raises LinkChanged, the fresh
            // payload that handler creates is then overwritten by the cloned one.
            var item = Factory.CreateObject() as IoMappingItem;
            item.IoFactoryLink.LinkPath = IoFactoryLink.LinkPath;
            if (IoMappingComponent.Component != null)
                item.IoMappingComponent.Component = ((ConceptElement)IoMappingComponent.Component).Clone() as IoMapping;
            return item;
        }

        /// <summary>
        /// Handles the LinkChanged event of the FactoryLink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void LinkChanged_Event(object sender, System.EventArgs e)
        {
            // The check against _lastIoFactory stops a repeated event for the same factory from
            // replacing the configured payload, with its addresses and bits, by a fresh default
            // one.
            if (IoFactoryLink.ValidReference && IoFactoryLink.Reference != _lastIoFactory)
            {
                IoMappingComponent.Component = IoFactoryLink.CheckedReference.CreateObject() as IoMapping;
                _lastIoFactory = IoFactoryLink.CheckedReference;
            }
        }
        #region Implementation of IChildrenView

        /// <summary>
        /// Gets the sub elements.
        /// </summary>
        /// <value>The sub elements.</value>
        IEnumerable<ConceptElement> IChildrenView.Children
        {
            // Mapping items show no child nodes in the tree.
            get
            {
                yield break;
            }
        }
        #endregion
    }
}
