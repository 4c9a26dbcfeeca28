/*
 * Gives a bindable item an image, a text and a tooltip, and keeps the text and tooltip current
 * when the selected language changes. The constructor subscribes to the global language-change
 * event, and on each change the handler raises PropertyChanged for the text and tooltip, so bound
 * views read them again.
 */
using System;
using System.ComponentModel;

namespace Concept.Utils.Wpf
{
    public abstract class ApplicationFunction : INotifyPropertyChanged
    {
        public const string TextPropertyName = "Text";
        public const string ToolTipPropertyName = "ToolTip";

        public ApplicationFunction(IntlText text, System.Windows.Media.ImageSource image, IntlText toolTip)
        {
            Intl.Dictionnary.SelectedLanguageChanged.Event += new EventHandler(SelectedLanguageChanged_Event);
            this.Text = text;
            this.Image = image;
            this.ToolTip = toolTip;
        }

        public System.Windows.Media.ImageSource Image { get; set; }
        public IntlText Text { get; set; }
        public IntlText ToolTip { get; set; }

        private void SelectedLanguageChanged_Event(object sender, EventArgs e)
        {
            // Notifies only when an item code is present; a null text or an empty code raises
            // nothing.
            if (Text != null && !string.IsNullOrEmpty(Text.ItemCode))
                DoPropertyChanged(TextPropertyName);

            if (ToolTip != null && !string.IsNullOrEmpty(ToolTip.ItemCode))
                DoPropertyChanged(ToolTipPropertyName);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void DoPropertyChanged(string name)
        {
            // Without subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
