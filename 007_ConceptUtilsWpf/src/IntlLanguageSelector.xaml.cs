/*
 * A WPF user control shows the shared Intl dictionary's languages in a list box and keeps the
 * list's selection and the dictionary's selected language code in step both ways. The dictionary's
 * change event moves the highlight to the matching entry, and picking an entry writes its code
 * back. The editor notification removes the event handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Concept;
using Concept.Utils.Wpf;

namespace Concept.Utils.Wpf
{
    public partial class IntlLanguageSelector : UserControl, INotifiableEditor
    {
        public IntlLanguageSelector()
        {
            InitializeComponent();

            // The dictionary's event holds a reference to this control until Notification removes
            // the handler on Closing or Removed.
            Intl.Dictionnary.SelectedLanguageChanged.Event += SelectedLanguageChanged_Event;

            UpdateLanguageList();
        }

        void SelectedLanguageChanged_Event(object sender, EventArgs e)
        {
            UpdateDisplayedSelectedLanguage();
        }

        private void UpdateLanguageList()
        {
            listBoxLanguages.Items.Clear();

            // The null language always goes first, ahead of the named languages.
            listBoxLanguages.Items.Add( IntlLanguage.NullLanguage );

            foreach (IntlLanguage language in Intl.Dictionnary.Languages)
            {
                // Languages with a null or empty name are left out of the list.
                if (language.Name != "" && language.Name!=null)
                {
                    listBoxLanguages.Items.Add(language);
                }
            }

            UpdateDisplayedSelectedLanguage();
        }

        private void UpdateDisplayedSelectedLanguage()
        {
            IntlLanguage item = null;
            foreach (IntlLanguage language in listBoxLanguages.Items)
            {
                // If several entries match, the last one wins; with no match the selection is
                // cleared to null.
                if (StringUtils.SameText(language.Code, Intl.Dictionnary.SelectedLanguageCode))
                {
                    item = language;
                }
            }

            // Setting SelectedItem raises SelectionChanged, and the equality check in
            // UpdateLanguage then keeps the code from being written back again.
            listBoxLanguages.SelectedItem = item;
        }

        private void UpdateLanguage()
        {
            if (listBoxLanguages.SelectedItem is IntlLanguage)
            {
                string code = (listBoxLanguages.SelectedItem as IntlLanguage).Code;
                if (code != Intl.Dictionnary.SelectedLanguageCode)
                {
                    Intl.Dictionnary.SelectedLanguageCode = code;
                }
            }
        }

        private void listBoxLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateLanguage();
        }

        void INotifiableEditor.Notification(EditorNotification notification, ref bool result)
        {
            if (notification == EditorNotification.Closing || notification == EditorNotification.Removed)
            {
                Intl.Dictionnary.SelectedLanguageChanged.Event -= SelectedLanguageChanged_Event;
            }

            // Result is set to true for every notification kind.
            result = true;
        }
    }
}
