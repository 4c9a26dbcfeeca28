/*
 * A navigation page for choosing the display language. OnApplyTemplate finds the list part of the
 * template and subscribes to its selection changes. Each new selection writes the chosen language
 * code to the shared Intl.Dictionnary. When the control loads, the list is set back to the code
 * already stored there, so the page shows the current language. A lazily built command opens an
 * existing file path with the shell, and two bindable flags, IsAdminMode and IsModeChoosable,
 * default to false.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace Concept.Utils.Wpf
{
    [TemplatePart(Name = PartSelectorName, Type = typeof(PasswordBox))]
    public class ConceptLanguagesView : NavigationControlItem
    {
        private const string PartSelectorName = "LanguagesListBox";
        
        static ConceptLanguagesView()
        {
            // Tells WPF to use the theme style keyed by this type as the default template, rather
            // than the base class's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptLanguagesView), new System.Windows.FrameworkPropertyMetadata(typeof(ConceptLanguagesView)));
        }

        public ConceptLanguagesView()
        {            
            Loaded += ConceptLanguagesView_Loaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The cast gives null if the part is missing or is not a Selector. In that case no
            // handler is attached and the Loaded handler does nothing.
            _selector = GetTemplateChild(PartSelectorName) as Selector;
            if (_selector != null)
            {
                _selector.SelectionChanged += OnLanguageChanged;
            }
        }

        WpfCommand _commandOpenIntl;
        public WpfCommand CommandOpenIntl
        {
            get
            {
                if (_commandOpenIntl == null)
                {
                    _commandOpenIntl = new WpfCommand();
                    // The command parameter must be a string path to an existing file. Any other
                    // parameter becomes null, File.Exists returns false, and nothing is started.
                    _commandOpenIntl.Executed += (object sender, EventArgs<object> e) =>
                    {
                        var path = e.Value as String;
                        if (File.Exists(path))
                        {
                            Process.Start(path);
                        }
                    };
                }
                return _commandOpenIntl;
            }
        }

        #region Properties

        #region NavigationItem Overrides

        public override IntlText NavigationMenuTitle
        {
            get
            {
                return new IntlText("Concept.Utils.Wpf.ConceptLanguagesView.NavigationControl.MenuTitle", "Language");
            }
        }

        public override IntlText NavigationMenuCategory
        {
            get { return NavigationControl.CategoryGeneral; }
        }
        #endregion

        public bool IsAdminMode
        {
            get { return (bool)GetValue(IsAdminModeProperty); }
            set { SetValue(IsAdminModeProperty, value); }
        }
        public static readonly DependencyProperty IsAdminModeProperty
            = DependencyProperty.Register("IsAdminMode", typeof(bool), typeof(ConceptLanguagesView), new UIPropertyMetadata(false));

        public bool IsModeChoosable
        {
            get { return (bool)GetValue(IsModeChoosableProperty); }
            set { SetValue(IsModeChoosableProperty, value); }
        }
        public static readonly DependencyProperty IsModeChoosableProperty =
            DependencyProperty.Register("IsModeChoosable", typeof(bool), typeof(ConceptLanguagesView), new PropertyMetadata(false));

        #endregion

        #region privates

        Selector _selector;

        private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item counts. A pure deselection has no added items and leaves
            // the current language code as it is.
            if (e.AddedItems.Count > 0)
            {
                Intl.Dictionnary.SelectedLanguageCode = ((IntlLanguage)e.AddedItems[0]).Code;
            }
        }

        private void ConceptLanguagesView_Loaded(object sender, RoutedEventArgs e)
        {
            // LanguagesListBox initialized AFTER OnLanguageChanged
            if(_selector != null)
            {
                // FirstOrDefault gives null when no language matches the stored code, which clears
                // the selection. When it does match, setting SelectedItem raises SelectionChanged,
                // and OnLanguageChanged writes the same code back.
                _selector.SelectedItem = Intl.Dictionnary.Languages.FirstOrDefault((IntlLanguage language) => { return language.Code == Intl.Dictionnary.SelectedLanguageCode; });
            }
        }

        #endregion
    }
}
