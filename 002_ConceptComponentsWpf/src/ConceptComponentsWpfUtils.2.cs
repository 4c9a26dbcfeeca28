/*
 * Extension helper that filters a ConceptFactories set down to the factories whose types
 * ConceptModelUtils.GetAttributeRoot reports as root.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;

namespace Concept.Components.Wpf
{
    public static class ConceptComponentsWpfUtils
    {
        /// <summary>
        /// Returns a new collection and leaves the input unchanged; an empty input gives an empty
        /// result.
        /// </summary>
        public static ConceptFactories GetRootFactories(this ConceptFactories factories)
        {
            ConceptFactories rootFactories = new ConceptFactories();

            foreach (ConceptFactory factory in factories)
                if (ConceptModelUtils.GetAttributeRoot(factory.Type))
                    rootFactories.RegisterFactory(factory);

            return rootFactories;
        }
    }
}
