using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Base for controls that also raise INotifyPropertyChanged. Derived classes call
    /// DoPropertyChanged with the property name after they change a value.
    /// </summary>
    public class ControlNotifyPropertyChanged : Control, INotifyPropertyChanged
    {
        #region Public Events

        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Event Invoking Methods

        /// <summary>
        ///     Invokes an event that notifies listeners that the value of a property is changing.
        /// </summary>
        /// <param name="propertyName">The name of the property that that is changing.</param>
        protected virtual void DoPropertyChanged(string propertyName)
        {
            // When no handler is attached, nothing is raised and no event args are allocated.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        #endregion
    }
}
