/*
 * Builds a tree of application functions, where a folder keeps an ordered list of children that
 * can be folders, commands or separators. The AddNew helpers construct a child, append it through
 * Add and return it, so callers can keep filling a new subfolder or hold on to a command they
 * created.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents a folder with multiple application functions.
    /// </summary>
    public class ApplicationFunctionFolder : ApplicationFunction
    {
        /// <summary>
        /// Children are kept in insertion order, and nothing rejects duplicates or null entries.
        /// </summary>
        private readonly List<ApplicationFunction> _functions;

        public ApplicationFunctionFolder(IntlText text, ImageSource image, IntlText toolTip = null) : base(text, image, toolTip)
        {
            _functions = new List<ApplicationFunction>();
        }

        /// <summary>
        /// This returns the list itself typed as IEnumerable, so it reflects later additions and
        /// removals.
        /// </summary>
        public IEnumerable<ApplicationFunction> Functions => _functions;

        public void Add(ApplicationFunction function)
        {
            _functions.Add(function);
        }

        public ApplicationFunctionFolder AddNewFolder(IntlText intlText, ImageSource image = null, IntlText tooltip = null)
        {
            var folder = new ApplicationFunctionFolder(intlText, image, tooltip);
            Add(folder);
            return folder;
        }

        public ApplicationFunctionCommand AddNewCommand(IntlText intlText, ImageSource image, ICommand command, IntlText tooltip = null)
        {
            var command1 = new ApplicationFunctionCommand(intlText, image, command, tooltip);
            Add(command1);
            return command1;
        }

        public void AddNewSeparator()
        {
            Add(new ApplicationFunctionSeparator());
        }

        public void AddRange(IEnumerable<ApplicationFunction> functions)
        {
            _functions.AddRange(functions);
        }

        public void Remove(ApplicationFunction function)
        {
            // List.Remove drops only the first matching occurrence, so a function added twice
            // stays once.
            if(_functions.Contains(function))
                _functions.Remove(function);
        }
    }
}
