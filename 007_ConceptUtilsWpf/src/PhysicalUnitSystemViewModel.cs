using System.Collections.Generic;
using System.Linq;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Item of a <see cref="PhysicalUnitSelector"/> list: selecting it makes its system the
    /// selected one.
    /// </summary>
    public class PhysicalUnitSystemViewModel
    {
        public PhysicalUnitSystemViewModel(PhysicalUnitSystem system)
        {
            System = system;
        }

        public PhysicalUnitSystem System { get; private set; }

        /// <summary>
        /// One item for each known system, as the selector lists them.
        /// </summary>
        public static IEnumerable<PhysicalUnitSystemViewModel> Items
        {
            get { return PhysicalUnitSystems.Items.Select(system => new PhysicalUnitSystemViewModel(system)).ToList(); }
        }

        public override string ToString()
        {
            return System.IntlName.ToString();
        }
    }
}
