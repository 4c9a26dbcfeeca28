/*
 * Declares a callback signature that takes an object and event arguments and returns a Boolean.
 */
using System;

namespace Concept.Components.Wpf
{
	public delegate Boolean BooleanHandler(Object instance, EventArgs args);
}
