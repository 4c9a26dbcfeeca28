/*
 * Holds the picture, localized caption and localized tooltip of an entry that a user interface can
 * show. An entry is either a command carrying an ICommand, a separator with no content, or (in the
 * folder type) a group of entries. Each entry registers for the dictionary's language change in
 * its constructor and then raises PropertyChanged for Text and ToolTip, so bound views can read
 * the captions again in the new language.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using Concept.Utils;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Defines a base class for application functions.
    /// </summary>
    public abstract class ApplicationFunction : INotifyPropertyChanged
    {
        #region CONSTANTS

        public const string TextPropertyName = "Text";
        public const string ToolTipPropertyName = "ToolTip";

        #endregion

        #region PROPERTIES

        public ImageSource Image { get; set; }
        public IntlText Text { get; set; }
        public IntlText ToolTip { get; set; }

        #endregion

        #region CONSTRUCTORS

        public ApplicationFunction(IntlText text, ImageSource image, IntlText toolTip)
        {
            // Registered before the properties are assigned, and only in the constructor, so
            // replacing Text or ToolTip later needs no new registration.
            Intl.Dictionnary.SelectedLanguageChanged.Event += SelectedLanguageChanged_Event;

            Text = text;
            Image = image;
            ToolTip = toolTip;
        }

        #endregion

        #region IMPLEMENTATION OF EVENTS

        private void SelectedLanguageChanged_Event(object sender, System.EventArgs e)
        {
            // Texts that are null or have a null or empty ItemCode raise no notification. Only
            // texts with an ItemCode are refreshed.
            if (Text != null && !string.IsNullOrEmpty(Text.ItemCode))
                DoPropertyChanged(TextPropertyName);
            if (ToolTip != null && !string.IsNullOrEmpty(ToolTip.ItemCode))
                DoPropertyChanged(ToolTipPropertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name. Nothing happens when no handler is
        /// attached.
        /// </summary>
        protected void DoPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }

    public abstract class ApplicationFunctionItem : ApplicationFunction
    {
        public ApplicationFunctionItem(IntlText text, ImageSource image, IntlText toolTip) : base(text, image, toolTip)
        {
        }
    }

    public class ApplicationFunctionCommand : ApplicationFunctionItem
    {
        public ICommand Command { get; set; }

        public ApplicationFunctionCommand(IntlText text, ImageSource image, ICommand command, IntlText toolTip = null)
            : base(text, image, toolTip)
        {
            Command = command;
        }
    }

    public class ApplicationFunctionSeparator : ApplicationFunctionItem
    {
        /// <summary>
        /// All three values are null, so a separator never raises a language change notification.
        /// </summary>
        public ApplicationFunctionSeparator() : base(null, null, null) { }
    }
}
