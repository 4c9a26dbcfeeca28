/*
 * ICommand whose behavior comes from subscribers. Execute raises Executed with the parameter, and
 * CanExecute raises CanExecuteChecking, where a handler may veto. CanExecuteChanged is routed to
 * CommandManager.RequerySuggested, so RaiseCanExecuteChanged makes WPF requery all commands.
 */
using System;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
	public class WpfCommand : ICommand
	{
		#region Fields

		private event EventHandler<CancelEventArgs<object>> _canExecuteChecking;

		#endregion

		#region Methods

		public void RaiseCanExecuteChanged()
		{
			CommandManager.InvalidateRequerySuggested();
		}

		#endregion

		#region Events

		private event EventHandler<EventArgs<object>> _executedHandler;
		public event EventHandler<EventArgs<object>> Executed
		{
			add { _executedHandler += value; }
			remove { _executedHandler -= value; }
		}
		protected void OnExecuted(object parameter)
		{
			// Executing with no subscribers does nothing.
			if (_executedHandler != null)
			{
                var eventArgs = new EventArgs<object>(parameter);
				_executedHandler.Invoke(this, eventArgs);
			}
		}

		public event EventHandler<CancelEventArgs<object>> CanExecuteChecking
		{
			add { _canExecuteChecking += value; }
			remove { _canExecuteChecking -= value; }
		}
		protected bool OnCanExecuteChecking(object parameter)
		{
			// With no handlers the command is always enabled; several handlers share one args
			// object, so the last one to set the flag decides.
			var canExecute = true;
			if (_canExecuteChecking != null)
			{
                var e = new CancelEventArgs<object>(parameter);
				_canExecuteChecking.Invoke(this, e);
				canExecute = e.CanExecute;
			}

			return canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return OnCanExecuteChecking(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
		public void Execute(object parameter)
		{
			OnExecuted(parameter);
		}

		#endregion
	}
}
