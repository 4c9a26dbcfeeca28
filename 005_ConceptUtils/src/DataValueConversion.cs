namespace Concept.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    #region Physical Units
    /// <summary>
    /// Describes a physical unit (kg, m/s, °C, ...)
    /// </summary>
    public abstract class PhysicalUnit
    {
        /// <summary>
        /// Attempts to interpret the given text as a value of this unit
        /// </summary>
        /// <param name="text">The text. It may or may not contain the unit symbol.</param>
        /// <param name="value">The result (valid only if the result is true)</param>
        /// <returns>True if the text can be interpreted as a valid value, false otherwise.</returns>
        public abstract bool ValueFromString(string text, out double value);

        /// <summary>
        /// Interprets the given text as a value of this unit
        /// </summary>
        /// <param name="text">The text. It may or may not contain the unit symbol.</param>
        /// <returns>The interpreted value</returns>
        public double ValueFromString(string text)
        {
            double result;
            if (ValueFromString(text, out result))
            {
                return result;
            }
            // Raised only when the non-throwing overload reports failure; the message names the
            // unit symbol.
            throw new ConceptException("Could not interpret '" + text + "' as a valid value of the physical unit '" + Symbol + "'.");
        }

        /// <summary>
        /// Converts the given value to a string containing a representation
        /// of the value and the unit symbol.
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="stringFormatSpecifier">The format numbers with</param>
        /// <returns>A string representation of the value and unit symbol</returns>
        public abstract string ValueToString(double value, StringFormatSpecifier stringFormatSpecifier = StringFormatSpecifier.Number);

        /// <summary>
        /// Converts the given value to a string containing a representation
        /// of the value and the unit symbol.
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="stringFormat">The format numbers with</param>
        /// <returns>A string representation of the value and unit symbol</returns>
        public abstract string ValueToString(double value, string stringFormat);

        public PhysicalUnit(string symbol)
        {
            Symbol = symbol;
        }

        /// <summary>
        /// Gets the symbol.
        /// </summary>
        /// <value>The symbol.</value>
        public string Symbol { get; private set; }
    }

    /// <summary>
    /// A simple physical unit that can be expressed as a factor times the internal unit
    /// </summary>
    public class PhysicalUnitSimple : PhysicalUnit
    {
        /// <summary>
        /// factor is the internal value of one displayed unit: with metres internal and a "km"
        /// unit, factor 1000.
        /// </summary>
        public PhysicalUnitSimple(string symbol, double factor, int decimals)
            : base(symbol)
        {
            ValueOfUnit = factor;
            Decimals = decimals;
        }

        public double ValueOfUnit { get; private set; }

        public int Decimals { get; private set; }

        /// <summary>
        /// Parses with the current culture and scales into internal units: "2.5" with factor 1000
        /// gives 2500. On failure, value is 0.
        /// </summary>
        public override bool ValueFromString(string text, out double value)
        {
            double result;
            string number = text;
            if (number != null && !string.IsNullOrEmpty(Symbol) && number.TrimEnd().EndsWith(Symbol, StringComparison.Ordinal))
            {
                number = number.TrimEnd();
                number = number.Substring(0, number.Length - Symbol.Length);
            }
            bool valid = Double.TryParse(number, out result);

            if (valid)
            {
                value = result * ValueOfUnit;
                return valid;
            }
            else
            {
                value = 0;
                return valid;
            }
        }

        public override string ValueToString(double value, StringFormatSpecifier stringFormatSpecifier = StringFormatSpecifier.Number)
        {
            string characterFormatSpecifier = string.Empty;
            switch (stringFormatSpecifier)
            {
                case StringFormatSpecifier.Currency:
                    characterFormatSpecifier = "C";
                    break;
                case StringFormatSpecifier.Decimal:
                    characterFormatSpecifier = "D";
                    break;
                case StringFormatSpecifier.Exponential:
                    characterFormatSpecifier = "E";
                    break;
                case StringFormatSpecifier.FixedPoint:
                    characterFormatSpecifier = "F";
                    break;
                case StringFormatSpecifier.General:
                    characterFormatSpecifier = "G";
                    break;
                case StringFormatSpecifier.Number:
                    characterFormatSpecifier = "N";
                    break;
                case StringFormatSpecifier.Percent:
                    characterFormatSpecifier = "P";
                    break;
                case StringFormatSpecifier.RoundTrip:
                    characterFormatSpecifier = "R";
                    break;
                case StringFormatSpecifier.Hexadecimal:
                    characterFormatSpecifier = "X";
                    break;
            }

            // Converts back and appends Decimals to the specifier: 2500 with factor 1000, Number
            // and 2 decimals gives "{0:N2}" of 2.5, i.e. "2.50". Percent multiplies by 100, so 0.5
            // with factor 1 shows as "50.00 %".
            object scaled = value / ValueOfUnit;
            if (stringFormatSpecifier == StringFormatSpecifier.Decimal || stringFormatSpecifier == StringFormatSpecifier.Hexadecimal)
            {
                scaled = (long)Math.Round(value / ValueOfUnit);
            }
            return String.Format("{0:" + characterFormatSpecifier + Decimals.ToString(CultureInfo.InvariantCulture) + "}", scaled);
        }

        public override string ValueToString(double value, string stringFormat)
        {
            // stringFormat is a full composite format, e.g. "{0:0.0} km"; the value is divided by
            // the factor first.
            return String.Format(stringFormat, value / ValueOfUnit);
        }
    }

    #endregion

    #region Physical Unit Dimensions

    public class ConceptPhysicalUnitDimensionAttribute:Attribute
    {
        public ConceptPhysicalUnitDimensionAttribute(string unit)
        {
            Unit = unit;
        }

        public string Unit { get; set; }
    }

    /// <summary>
    /// A physical unit dimension is a named physical unit (length, velocity, temperature)
    /// that has one physical unit for each unit system that has been defined.
    /// </summary>
    public class PhysicalUnitDimension
    {
        /// <summary>
        /// PhysicalUnitSystem does not override equality, so systems are matched by reference: two
        /// systems with the same name are different keys.
        /// </summary>
        private Dictionary<PhysicalUnitSystem, PhysicalUnit> _units = new Dictionary<PhysicalUnitSystem, PhysicalUnit>();
        private PhysicalUnitDimensionUnitIndexer _indexer;

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id { get; private set; }

        public PhysicalUnit DefaultUnit { get; private set; }

        /// <summary>
        /// Gets the <see cref="PhysicalUnitDimension.PhysicalUnitDimensionUnitIndexer"/> for
        /// getting or setting a physical unit for a given system.
        /// </summary>
        /// <value>The unit.</value>
        public PhysicalUnitDimensionUnitIndexer Unit { get { return _indexer; } }

        /// <summary>
        /// Checks if this dimension has a physical unit for the specified system.
        /// </summary>
        /// <param name="system">The system.</param>
        /// <returns><c>true</c> if this instance has unit for system; otherwise, <c>false</c>.</returns>
        public bool HasUnitForSystem(PhysicalUnitSystem system)
        {
            return _units.ContainsKey(system);
        }

        #region Constructor
        /// <summary>
        /// Internal, so code outside this assembly obtains dimensions only through
        /// PhysicalUnitDimensions.Add, which registers them.
        /// </summary>
        internal PhysicalUnitDimension(string id, PhysicalUnit defaultUnit=null)
        {
            Id = id;
            DefaultUnit = defaultUnit;
            _indexer = new PhysicalUnitDimensionUnitIndexer(this);
        }
        #endregion

        #region Inner Class
        public class PhysicalUnitDimensionUnitIndexer
        {
            private readonly PhysicalUnitDimension _owner;

            /// <summary>
            /// Gets or sets the <see cref="PhysicalUnit"/> with the specified system.
            /// </summary>
            /// <value>The <see cref="PhysicalUnit"/>.</value>
            public PhysicalUnit this[PhysicalUnitSystem system]
            {
                // Lookup order: the unit set for this system, then the default unit, then an
                // exception.
                get 
                { 
                    if (_owner._units.ContainsKey(system))
                    {
                        return _owner._units[system];
                    }
                    if (_owner.DefaultUnit != null)
                    {
                        return _owner.DefaultUnit;
                    }
                    throw new ConceptException(string.Format("PhysicalDimension {0} has no physical unit for system {1}", _owner.Id, system.IntlName.DefaultText));
                }
                set 
                {
                    // Replaces any unit already set for this system, and raises the collection's
                    // change event although only this dimension changed.
                    _owner._units[system] = value;
                    PhysicalUnitDimensions.CollectionChanged.RaiseEvent();
                }
            }

            internal PhysicalUnitDimensionUnitIndexer(PhysicalUnitDimension owner)
            {
                _owner = owner;
            }
        }
        #endregion
    }
    #endregion

    #region Physical Unit Dimensions Collection

    /// <summary>
    /// Static class acting as a collection for <see cref="PhysicalUnitDimension"/>
    /// </summary>
    public static class PhysicalUnitDimensions
    {
        /// <summary>
        /// Triggered when the collection is modified
        /// </summary>
        public static ConceptWeakEventSource CollectionChanged = new ConceptWeakEventSource();

        /// <summary>
        /// Ids compare case-sensitively.
        /// </summary>
        private static Dictionary<string, PhysicalUnitDimension> _items = new Dictionary<string, PhysicalUnitDimension>();

        /// <summary>
        /// Checks if an item with the given id exists
        /// </summary>
        /// <param name="id">The id.</param>
        public static bool Contains(string id)
        {
            return _items.ContainsKey(id);
        }

        /// <summary>
        /// Adds the new <see cref="PhysicalUnitDimension"/>.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="defaultUnit">The default unit.</param>
        /// <returns><see cref="PhysicalUnitDimension"/>.</returns>
        /// <exception cref="ConceptException"></exception>
        public static PhysicalUnitDimension Add(string id, PhysicalUnit defaultUnit=null)
        {
            // A duplicate id throws rather than replacing the existing dimension.
            if (!Contains(id))
            {
                PhysicalUnitDimension item = new PhysicalUnitDimension(id, defaultUnit: defaultUnit);
                _items.Add(id, item);
                CollectionChanged.RaiseEvent();
                return item;
            }
            throw new ConceptException(string.Format("A physical unit dimension with id \"{0}\" already exists", id));
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>The items.</value>
        public static IEnumerable<PhysicalUnitDimension> Items
        {
            // A live view of the dictionary: adding a dimension while enumerating it throws
            // InvalidOperationException.
            get { return _items.Values; }
        }

        /// <summary>
        /// Gets the specified <see cref="PhysicalUnitDimension"/>.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <exception cref="ConceptException"></exception>
        public static PhysicalUnitDimension Get(string id)
        {
            if (_items.ContainsKey(id))
            {
                return _items[id];            
            }
            throw new ConceptException(string.Format("A physical unit dimension with id \"{0}\" does not exist", id));
        }
    }
    #endregion

    #region Physical Unit System

    /// <summary>
    /// The same physical dimension may have different units in different parts of the world,
    /// for example inch and meter for length. The union of all units of all dimensions for 
    /// a specific collection of systems (for example SI+US) is a unit system.
    /// </summary>
    public class PhysicalUnitSystem
    {
        /// <summary>
        /// Gets the internationalized name.
        /// </summary>
        /// <value>The internationalized name.</value>
        public IntlText IntlName { get; private set; }

        /// <summary>
        /// Gets the  name.
        /// </summary>
        /// <value>The  name.</value>
        public string Name { get { return IntlName.DefaultText; } }

        #region Constructor
        internal PhysicalUnitSystem(IntlText intlName)
        {
            IntlName = intlName;
        }
        #endregion
    }
    #endregion
}
