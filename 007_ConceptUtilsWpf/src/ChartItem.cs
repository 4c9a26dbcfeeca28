using System.ComponentModel;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents a key - value pair
    /// </summary>
    public class ChartItem : INotifyPropertyChanged
    {
        #region Title
        /// <summary>
        /// Title property name
        /// </summary>
        public const string TitlePropertyName = "Title";

        private string _title;

        /// <summary>
        /// Title of item.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // Notifies only on a change, using an ordinal string comparison.
                if (_title != value)
                {
                    _title = value;
                    DoPropertyChanged(TitlePropertyName);
                }
            }
        }
        #endregion // Title

        #region Value
        /// <summary>
        /// Value property name
        /// </summary>
        public const string ValuePropertyName = "Value";

        private double _value;

        /// <summary>
        /// Value of item
        /// </summary>
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // NaN never equals itself, so assigning NaN raises PropertyChanged every time.
                if (_value != value)
                {
                    _value = value;
                    DoPropertyChanged(ValuePropertyName);
                }
            }
        }
        #endregion // Value

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// Interface INotifyPropertyChanged implementation for view binding
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method to raise the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">The propery changed name</param>
        public void DoPropertyChanged(string propertyName)
        {
            // Public so that outside code can raise notifications for this item.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged implementation
    }
}
