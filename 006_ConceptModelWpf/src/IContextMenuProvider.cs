using System.Collections.Generic;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// An element that gives its own context menu instead of the default one of its kind.
    /// </summary>
    public interface IContextMenuProvider
    {
        IEnumerable<ApplicationFunction> ContextMenu { get; }
    }
}
