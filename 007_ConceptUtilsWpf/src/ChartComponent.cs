/*
 * Base for chart objects that have a settable Name and raise PropertyChanged by hand, so WPF
 * bindings can follow changes made by subclasses.
 */
using System.ComponentModel;

namespace Concept.Utils.Wpf
{
    public abstract class ChartComponent: INotifyPropertyChanged
    {
        public string Name { get; set; }

        #region Public Event

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion //Public Event

        #region Public Methods

        /// <summary>
        /// Public so subclasses and outside callers can raise change notifications; does nothing
        /// when no handler is attached.
        /// </summary>
        public void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion //Public Methods
    }
}
