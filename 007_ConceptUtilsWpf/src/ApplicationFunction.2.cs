using System.Windows.Input;
using System.Windows.Media;
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents a function of this application.
    /// </summary>
    public abstract class ApplicationFunctionItem : ApplicationFunction
    {
	    /// <summary>
	    /// Base for entries placed inside folders: commands and separators.
	    /// </summary>
	    public ApplicationFunctionItem(IntlText text, ImageSource image, IntlText toolTip) : base(text, image, toolTip)
	    {
	    }
    }

    /// <summary>
    /// Represents a command function of this application.
    /// </summary>
    public class ApplicationFunctionCommand : ApplicationFunctionItem
    {
        public ApplicationFunctionCommand(IntlText text, ImageSource image, ICommand command, IntlText toolTip = null) : base(text, image, toolTip)
        {
            Command = command;
        }

        /// <summary>
        /// The setter allows replacing the command after the item has been added to a folder.
        /// </summary>
        public ICommand Command { get; set; }
    }

    /// <summary>
    /// Represents a line to separate application functions.
    /// </summary>
    public class ApplicationFunctionSeparator : ApplicationFunctionItem
    {
        /// <summary>
        /// A separator carries no text, image or tooltip, and has no command.
        /// </summary>
        public ApplicationFunctionSeparator() : base(null, null, null)
        {
        } 
    }
}
