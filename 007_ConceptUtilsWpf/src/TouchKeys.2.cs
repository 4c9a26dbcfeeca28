/*
 * Maps integer keys to TouchKey values, adding no members of its own.
 */
namespace Concept.Utils.Wpf
{
    using System.Collections.Generic;

    public class TouchKeys : Dictionary<int, TouchKey>
    {

    }
}
