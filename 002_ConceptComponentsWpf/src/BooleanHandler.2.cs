/*
 * Declares a delegate taking a sender and EventArgs and returning a bool.
 */
using System;

namespace Concept.Components.Wpf
{
    public delegate bool BooleanHandler(object instance, EventArgs args);
}
