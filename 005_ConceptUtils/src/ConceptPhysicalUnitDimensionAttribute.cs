/*
 * Attribute that carries a unit string, stored unchanged in a settable Unit property.
 */
using System;

namespace Concept.Utils
{
    public class ConceptPhysicalUnitDimensionAttribute : Attribute
    {
        public ConceptPhysicalUnitDimensionAttribute(string unit)
        {
            Unit = unit;
        }

        public string Unit { get; set; }
    }
}
