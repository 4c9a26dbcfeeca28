using System.Collections;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents a ChartSerie.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Typically accepted as argument or return type of a
    /// function which expect to work with a common series
    /// rather than a specific IEnumarable type.
    /// </para>
    /// </remarks>
    public class ChartSerie : ChartComponent
    {
        #region Constructor
        /// <summary>
        /// default ctor
        /// </summary>
        public ChartSerie()
        {
            // Each instance gets its own time-seeded Random, so series built in quick succession
            // can draw the same colour. Next(255) yields 0 to 254, so no channel reaches 255;
            // alpha is always fully opaque.
            var r = new System.Random();
            this.Color = new SolidColorBrush(new Color() { A = (byte)255, R = (byte)r.Next(255), G = (byte)r.Next(255), B = (byte)r.Next(255) });
        }
        /// <summary>
        /// Builds the chart
        /// </summary>
        /// <param name="keyValues">The element used for build the charts series</param>
        public ChartSerie(IEnumerable keyValues)
        {
            // This constructor sets no Color, so it stays null.
            this.KeyValues = keyValues;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the key values
        /// </summary>
        public IEnumerable KeyValues { get; set; }

        /// <summary>
        /// Gets or sets the color of the serie
        /// </summary>
        public Brush Color { get; set; }

        #endregion // Public properties
    }
}
