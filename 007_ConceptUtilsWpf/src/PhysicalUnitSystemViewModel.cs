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

        public override string ToString()
        {
            return System.IntlName.ToString();
        }
    }
}
