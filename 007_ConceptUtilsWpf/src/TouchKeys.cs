/*
 * Dictionary of TouchKey objects under int keys, with no behaviour beyond Dictionary itself.
 */
using System.Collections.Generic;

namespace Concept.Utils.Wpf
{
    public class TouchKeys : Dictionary<int, TouchKey>
    {
        public TouchKeys()
        {
        }
    }
}
