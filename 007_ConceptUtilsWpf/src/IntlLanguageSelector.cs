using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Logique d'interaction pour IntlLanguageSelector.xaml
    /// </summary>
    public partial class IntlLanguageSelector : UserControl, INotifiableEditor
    {
        /// <summary>
        /// Initialisation de la liste des langues (voir Intl.Dictionnary) et s'abonner aux changements de langues extérieures
        /// </summary>
        public IntlLanguageSelector()
        {
            InitializeComponent();

            // The dictionary event keeps a reference to this control until the close-request or
            // unload notification removes it.
            Intl.Dictionnary.SelectedLanguageChanged.Event += SelectedLanguageChanged_Event;

            // The list is built only here, so languages added to the dictionary later are not
            // shown.
            UpdateLanguageList();
        }

        /// <summary>
        /// Mise à jour visuelle, sur l'écran, de la langue courante
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedLanguageChanged_Event( object sender, EventArgs e )
        {
            //
            //  On re-synchronise avec la langue courante
            //
                UpdateDisplayedSelectedLanguage();
        }

        /// <summary>
        /// Mise à jour de la liste de langues à partir du dictionnaire
        /// </summary>
        private void UpdateLanguageList()
        {
            listBoxLanguages.Items.Clear();

            //
            //  La première ne sera pas dans la liste, car c'est la langue nulle
            //
            listBoxLanguages.Items.Add( IntlLanguage.NullLanguage );

            foreach ( IntlLanguage language in Intl.Dictionnary.Languages )
                if ( language.Name != "" && language.Name != null )
                    listBoxLanguages.Items.Add( language );

            UpdateDisplayedSelectedLanguage();
        }

        /// <summary>
        /// Sélection de la langue dans l'écran de sélection
        /// </summary>
        private void UpdateDisplayedSelectedLanguage()
        {
            IntlLanguage selectedItem = null;

            // The last match wins; with no match the selection is cleared.
            foreach ( IntlLanguage language in listBoxLanguages.Items )
                if ( Concept.Utils.StringUtils.SameText( language.Code, Intl.Dictionnary.SelectedLanguageCode ) )
                    selectedItem = language;

            listBoxLanguages.SelectedItem = selectedItem;
        }

        /// <summary>
        /// Mise à jour de la langue courante à partir de l'écran de sélection
        /// </summary>
        private void UpdateLanguage()
        {
            // A cleared selection (list emptied, or no code matched) yields null here and leaves
            // the language unchanged.
            if ( listBoxLanguages.SelectedItem is IntlLanguage )
            {
                string languageCode = ( listBoxLanguages.SelectedItem as IntlLanguage ).Code;

                // Selecting an item from the change event re-enters here through SelectionChanged,
                // so writing only on a differing code avoids setting the same language back.
                if ( languageCode != Intl.Dictionnary.SelectedLanguageCode )
                    Intl.Dictionnary.SelectedLanguageCode = languageCode;
            }
        }

        /// <summary>
        /// Mise à jour forcée de la langue courante
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBoxLanguages_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            UpdateLanguage();
        }

        /// <summary>
        /// Désabonnement lors de la demande de fermeture
        /// </summary>
        /// <param name="notification"></param>
        /// <param name="result"></param>
        void INotifiableEditor.Notification( EditorNotification notification, ref bool result )
        {
            switch ( notification )
            {
                case EditorNotification.CloseRequest:
                case EditorNotification.Unload:
                    Intl.Dictionnary.SelectedLanguageChanged.Event -= SelectedLanguageChanged_Event;
                    break;
            }

            // Close and unload are never refused, and every other notification is also accepted.
            result = true;
        }
    }
}
