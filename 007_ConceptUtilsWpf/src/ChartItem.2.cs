/*
 * Holds one chart entry, a title and a numeric value. Each setter raises PropertyChanged with the
 * matching name constant only when the new value differs from the old one, so bound views refresh
 * without redundant notifications.
 */
using System.ComponentModel;

namespace Concept.Utils.Wpf
{
    public class ChartItem : INotifyPropertyChanged
    {
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    DoPropertyChanged(TitlePropertyName);
                }
            }
        }
        public const string TitlePropertyName = "Title";
        string _title;

        #region Value Property
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // NaN never equals itself, so assigning NaN while the value is already NaN still
                // raises a notification.
                if (_value != value)
                {
                    _value = value;
                    DoPropertyChanged(ValuePropertyName);
                }
            }
        }
        public const string ValuePropertyName = "Value";
        double _value;
        #endregion

        #region Boilerplate
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so other code can raise a change for any name. With no subscribers it does
        /// nothing.
        /// </summary>
        public void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion    
    }
}
