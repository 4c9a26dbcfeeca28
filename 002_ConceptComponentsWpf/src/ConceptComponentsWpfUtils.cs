/*
 * Filters a factory set down to the factories whose type ConceptModelUtils.GetAttributeRoot
 * accepts, registering them in enumeration order into a new ConceptFactories; the input is only
 * enumerated, and an empty input yields an empty set.
 */
using Concept.Model;
using Concept.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    public static class ConceptComponentsWpfUtils
    {
        public static ConceptFactories GetRootFactories(this ConceptFactories factories)
        {
            var rootFactories = new ConceptFactories();
            foreach(var factory in factories)
            {
                if(ConceptModelUtils.GetAttributeRoot(factory.Type))
                {
                    rootFactories.RegisterFactory(factory);
                }
            }
            return rootFactories;
        }
    }
}
