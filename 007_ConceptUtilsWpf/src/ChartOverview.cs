/*
 * Base types for chart parts that raise property-change notifications, including an abstract
 * key/value pair whose subclasses supply both values.
 */
using System.ComponentModel;

namespace Concept.Utils.Wpf
{
    public abstract class ChartComponent : INotifyPropertyChanged
    {
        #region Properties

        public string Name { get; set; }

        #endregion // Properties

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; when nothing has subscribed, the null check
        /// makes this do nothing.
        /// </summary>
        public void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged
    }

    public abstract class KeyValueProvider : ChartComponent
    {
        #region Properties

        public abstract object Key { get; }
        public abstract object Value { get; }

        #endregion // Properties
    }
}
