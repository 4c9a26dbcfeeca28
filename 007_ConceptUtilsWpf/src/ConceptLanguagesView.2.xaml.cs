/*
 * Code-behind for a language picker that keeps its list box in step with the selected language
 * code in Intl.Dictionnary. Picking an item writes that item's code to the dictionary, and each
 * load selects the item whose code matches the current one. It also exposes an IsAdminMode
 * dependency property that defaults to false.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public partial class ConceptLanguagesViewUserControl
    {
        public ConceptLanguagesViewUserControl()
        {
            InitializeComponent();

            // Restoring the selection on Loaded, not here, repeats it each time the control is
            // loaded again; with no matching language, FirstOrDefault gives null and nothing stays
            // selected.
            Loaded += ConceptLanguagesView_Loaded;
        }

        #region properties

        public bool IsAdminMode
        {
            get { return (bool)GetValue(IsAdminModeProperty); }
            set { SetValue(IsAdminModeProperty, value); }
        }

        public static readonly DependencyProperty IsAdminModeProperty =
            DependencyProperty.Register("IsAdminMode", typeof(bool), typeof(ConceptLanguagesViewUserControl),
                                    new UIPropertyMetadata(false));

        #endregion

        #region Events
        /// <summary>
        /// Permet de switcher entre les langues
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes a selection has no added items, so it leaves the language
            // unchanged.
            if (e.AddedItems.Count > 0)
            {
                Intl.Dictionnary.SelectedLanguageCode = ((IntlLanguage)e.AddedItems[0]).Code;
            }
        }

        /// <summary>
        /// Reselect the actual language when re-opening the editor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConceptLanguagesView_Loaded(object sender, RoutedEventArgs e)
        {
            LanguagesListBox.SelectedItem = Intl.Dictionnary.Languages.FirstOrDefault(language => language.Code == Intl.Dictionnary.SelectedLanguageCode);
        }

        #endregion
    }
}
