using System.Windows;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// PhysicalSystem, inherited down the element tree (set with SetValue): the id of a physical
    /// unit system (<see cref="PhysicalUnitSystems.Find"/>) that the physical unit editors below
    /// the element show their values in, whatever system is selected. Unset, they follow
    /// <see cref="PhysicalUnitSystems.Selected"/>.
    /// </summary>
    public static class PhysicalUnitUtils
    {
        public static readonly DependencyProperty PhysicalSystem =
            DependencyProperty.RegisterAttached("PhysicalSystem", typeof(string), typeof(PhysicalUnitUtils),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
    }
}
