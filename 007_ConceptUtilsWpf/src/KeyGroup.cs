using System.Collections;
using System.Collections.Generic;

namespace Concept.Utils.Wpf
{
    #region KeyGroup component
    /// <summary>
    /// Represents the key viewed like a group
    /// </summary>
    public class KeyGroup : ChartComponent
    {
        #region Public properties
        /// <summary>
        /// Gets or sets the key point groups
        /// </summary>
        public List<PointGroup> PointGroups { get; set; }
        #endregion // Public properties

        public object ProcessSerie(IEnumerable keyValues)
        {
            return null;
        }
    }
    #endregion // KeyGroup component

    #region PointGroup component
    /// <summary>
    /// Represents a group of points
    /// </summary>
    public class PointGroup : KeyValueProvider
    {
        #region Fields
        #endregion // Fields

        #region Public properties
        /// <summary>
        /// Gets or sets the ChartPoint generators like function
        /// </summary>
        protected List<ChartPoint> Points { get; set; }

        /// <summary>
        /// Gets a string.empty
        /// </summary>
        /// <remarks>
        /// A PointGroup has only one key (a group) and is associated with a value.
        /// </remarks>
        public override object Key
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the value after function('s) execution
        /// </summary>
        /// <remarks>
        /// A PointGroup has only one key (a group) and is associated with a value.
        /// </remarks>
        public override object Value
        {
            get
            {
                return 0.0D;
            }
        }
        #endregion // Public properties
    }
    #endregion // PointGroup component
}
