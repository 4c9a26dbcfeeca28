namespace Concept.Utils
{
    /// <summary>
    /// Provides the abstract definition of a physical unit.
    /// </summary>
    public abstract class PhysicalUnit
    {
        public PhysicalUnit(string symbol)
        {
            Symbol = symbol;
        }

        /// <summary>
        /// The symbol of this unit.
        /// </summary>
        public string Symbol { get; private set; }

        /// <summary>
        /// Returns the value of the given string.
        /// This method will raise an exception if the string is invalid,
        /// use ValueFromString(text, out value) to test without raising an exception.
        /// </summary>
        /// <param name="text">text to be interpreted</param>
        /// <returns>value expressed in the base unit of the dimension</returns>
        public double ValueFromString(string text)
        {
            // This wraps the TryParse-style overload and throws a ConceptException naming both the
            // text and the unit symbol when parsing fails.
            double value;

            if (ValueFromString(text, out value))
                return value;

            throw new ConceptException(string.Format("Could not interpret '{0}' as a valid value of the physical unit '{1}'.", text, Symbol));
        }

        /// <summary>
        /// Returns true if the text could be interpreted as a value expressed in this unit
        /// otherwise returns false.
        /// </summary>
        /// <param name="text">text to be interpreted</param>
        /// <param name="value">value expressed in the base unit of the dimension</param>
        public abstract bool ValueFromString(string text, out double value);

        public abstract string ValueToString(double value, StringFormatSpecifier stringFormatSpecifier = StringFormatSpecifier.Number);

        /// <summary>
        /// Returns the value represented as a string in this unit, using the given format.
        /// </summary>
        /// <param name="value">value expressed in the base unit of the dimension</param>
        /// <param name="stringFormat">composite format string</param>
        public abstract string ValueToString(double value, string stringFormat);
    }
}
