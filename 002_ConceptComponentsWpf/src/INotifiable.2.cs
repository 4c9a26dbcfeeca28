/*
 * Contract for comparable items that expose a WPF FrameworkElement as their view.
 */
using System;
using System.Windows;

namespace Concept.Components.Wpf
{
    public interface INotifiable: IComparable
    {
        FrameworkElement View { get; }
    }
}
