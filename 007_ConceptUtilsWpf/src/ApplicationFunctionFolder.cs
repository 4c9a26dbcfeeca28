/*
 * Groups entries into an ordered list that can contain nested folders, which builds a tree of
 * entries. The AddNew helpers create a folder, command or separator, append it and return it, so a
 * caller can keep filling the new child. Functions exposes the list itself, in insertion order.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Concept.Utils;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Defines a folder grouping application functions.
    /// </summary>
    public class ApplicationFunctionFolder : ApplicationFunction
    {
        /// <summary>
        /// Created in the constructor, so it is never null once the object exists.
        /// </summary>
        private readonly List<ApplicationFunction> _functions = null;
        public IEnumerable<ApplicationFunction> Functions { get { return _functions; } }


        public ApplicationFunctionFolder(IntlText text, ImageSource image, IntlText toolTip = null)
            : base(text, image, toolTip)
        {
            _functions = new List<ApplicationFunction>();
        }

        /// <summary>
        /// Adding the same entry twice is allowed and stores it twice. A null entry is also stored
        /// as given.
        /// </summary>
        public void Add(ApplicationFunction function)
        {
            _functions.Add(function);
        }

        public ApplicationFunctionFolder AddNewFolder(IntlText intlText, ImageSource image = null, IntlText tooltip = null)
        {
            ApplicationFunctionFolder function = new ApplicationFunctionFolder(intlText, image, tooltip);
            Add(function);
            return function;
        }

        public ApplicationFunctionCommand AddNewCommand(IntlText intlText, ImageSource image, ICommand command, IntlText tooltip = null)
        {
            ApplicationFunctionCommand function = new ApplicationFunctionCommand(intlText, image, command, tooltip);
            Add(function);
            return function;
        }

        public void AddNewSeparator()
        {
            Add(new ApplicationFunctionSeparator());
        }

        public void AddRange(IEnumerable<ApplicationFunction> functions)
        {
            // Delegates to List.AddRange, so a null sequence throws ArgumentNullException.
            _functions.AddRange(functions);
        }

        public void Remove(ApplicationFunction function)
        {
            // List.Remove deletes only the first equal occurrence, so an entry that was added
            // twice stays in the list once.
            if (_functions.Contains(function))
                _functions.Remove(function);
        }
    }
}
