namespace Concept.Utils
{
    /// <summary>
    /// Define a physical unit system.
    /// </summary>
    public class PhysicalUnitSystem
    {
        /// <summary>
        /// intl name of the physical unit dimension
        /// </summary>
        public IntlText IntlName { get; private set; }

        /// <summary>
        /// Name of the physical unit system
        /// </summary>
        public string Name
        {
            // The name is the default text of the localized name, not a translated one.
            get { return IntlName.DefaultText; }
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="intlName">intlname</param>
        internal PhysicalUnitSystem(IntlText intlName)
        {
            IntlName = intlName;
        }
    }
}
