/*
 * Makes PhysicalUnitEditor read-only by default by overriding the default of IsReadOnly to true;
 * nothing else changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public class PhysicalUnitDisplayer : PhysicalUnitEditor
    {
        #region Constructor

        static PhysicalUnitDisplayer()
        {
            IsReadOnlyProperty.OverrideMetadata(typeof(PhysicalUnitDisplayer), new UIPropertyMetadata(true));
        }

        #endregion
    }
}
