/*
 * Lets the user pick the UI language from a templated selector and keeps that selector in step
 * with Intl.Dictionnary.SelectedLanguageCode. Once the template is applied, the part named
 * LanguagesListBox is looked up, and its selection changes write the chosen language's code back
 * to the dictionary. On Loaded, the selector is preselected with the language whose code matches
 * the current one. If the part is missing or is not a Selector, neither direction does anything.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Concept.Utils.Wpf
{
  [TemplatePart(Name = PartSelectorName, Type = typeof(PasswordBox))]
  public class ConceptLanguagesView : NavigationControlItem
	{
    static ConceptLanguagesView()
    {
      // Makes WPF look up the default style and template keyed on this type instead of the base
      // type, so the theme supplies the LanguagesListBox part.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptLanguagesView), new FrameworkPropertyMetadata(typeof(ConceptLanguagesView)));
    }

    public ConceptLanguagesView()
    {
      // Preselection waits for Loaded and relies on _selector having been set by OnApplyTemplate.
      Loaded += ConceptLanguagesView_Loaded;
    }

    private const string PartSelectorName = "LanguagesListBox";
    private WpfCommand _commandOpenIntl;
    private Selector _selector;

    // Called by the engine after everything is loaded: overriding this is abolutely needed for those kind of things
    public override void OnApplyTemplate()
    {
     base.OnApplyTemplate();
     // The as cast gives null when the part is absent or is not a Selector.
     _selector = GetTemplateChild(PartSelectorName) as Selector; // checks if type
     if (_selector != null) // checks that there is a value
     {
        _selector.SelectionChanged += OnLanguageChanged;
     }
    }

    public WpfCommand CommandOpenIntl
    {
      get
      {
        if (_commandOpenIntl == null)
        { _commandOpenIntl = new WpfCommand();
          // The handler is attached once, on first access. The parameter must be a file path
          // string; anything else becomes null, File.Exists returns false and nothing opens.
          _commandOpenIntl.Executed += (sender, e) =>
          {
            var filePath = e.Value as string;
            if (File.Exists(filePath))
              System.Diagnostics.Process.Start(filePath);
          };
        }
        return _commandOpenIntl;
      }
    }

    public override IntlText NavigationMenuTitle => new IntlText("Concept.Utils.Wpf.ConceptLanguagesView.NavigationControl.MenuTitle", "Language");

    public override IntlText NavigationMenuCategory => NavigationControl.CategoryGeneral;

    public static readonly DependencyProperty IsAdminModeProperty= DependencyProperty.Register("IsAdminMode", typeof(bool), typeof(ConceptLanguagesView), new UIPropertyMetadata(false));


    public bool IsAdminMode
    {
      get { return (bool)GetValue(IsAdminModeProperty); }
      set { SetValue(IsAdminModeProperty, value); }
    }

    public static readonly DependencyProperty IsModeChoosableProperty= DependencyProperty.Register("IsModeChoosable", typeof(bool), typeof(ConceptLanguagesView), new PropertyMetadata(false));


    public bool IsModeChoosable
    {
      get { return (bool)GetValue(IsModeChoosableProperty); }
      set { SetValue(IsModeChoosableProperty, value); }
    }

	  private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
	  {
	    // Only the first added item counts. A pure deselection has no added items, so the current
	    // language stays. A non-IntlLanguage item would throw on the cast.
	    if(e.AddedItems.Count>0)
        Intl.Dictionnary.SelectedLanguageCode = ((IntlLanguage) e.AddedItems[0]).Code;
    }

	  void ConceptLanguagesView_Loaded(object sender, RoutedEventArgs e)
    {
      // If no language matches, FirstOrDefault gives null and clears the selection.
      // OnLanguageChanged then sees no added items and ignores it.
      if (_selector!=null)
        _selector.SelectedItem = Intl.Dictionnary.Languages.FirstOrDefault(language => language.Code == Intl.Dictionnary.SelectedLanguageCode);
    }
	}
}
