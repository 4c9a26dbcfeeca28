/*
 * Derived model elements call DoPropertyChanged with a property name to raise PropertyChanged for
 * bound listeners.
 */
using System.ComponentModel;

namespace Concept.Model
{
	public abstract class NotifierElement : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void DoPropertyChanged(string name)
		{
			// With no subscribers the event is null, so nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
