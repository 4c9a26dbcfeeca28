/*
 * A WPF control base that implements INotifyPropertyChanged, so derived controls can tell bindings
 * about changes to plain properties by calling a protected raise method.
 */
#region Using directives

using System.ComponentModel;
using System.Windows.Controls;

#endregion

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Control with events raising when property changed
    /// </summary>
    public class ControlNotifyPropertyChanged: Control, INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Protected methods

        /// <summary>
        /// Derived classes pass the changed property's name. The ?. call skips raising when nothing
        /// is subscribed.
        /// </summary>
        protected virtual void DoPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
