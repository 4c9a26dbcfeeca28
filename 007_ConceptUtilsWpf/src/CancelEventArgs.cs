/*
 * Event arguments that carry a read-only parameter and one mutable flag, which handlers clear to
 * veto an action.
 */
using System;

namespace Concept.Utils.Wpf
{
    public class CancelEventArgs<T> : EventArgs
    {
        private bool _canExecute;
        private readonly T _parameter;

        public CancelEventArgs(T parameter)
        {
            _canExecute = true;
            _parameter = parameter;
        }

        /// <summary>
        /// Cancel and CanExecute are inverted views of the same field, so setting either one
        /// changes both.
        /// </summary>
        public bool Cancel
        {
            get { return !_canExecute; }
            set { _canExecute = !value; }
        }

        public bool CanExecute
        {
            get { return _canExecute; }
            set { _canExecute = value; }
        }

        public T Parameter
        {
            get { return _parameter; }
        }
    }
}
