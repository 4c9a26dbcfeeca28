/*
 * Contract for comparable items that each expose a WPF element as their view.
 */
using System;
using System.Windows;

namespace Concept.Components.Wpf
{
	public interface INotifiable : IComparable
	{
		FrameworkElement View { get; }
	}
}
