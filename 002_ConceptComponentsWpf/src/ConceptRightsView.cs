/*
 * Defines a navigable rights view in the general menu category that exposes one save command,
 * which persists the shared rights repository.
 */
using System.Windows;
using Concept.Utils;
using static Concept.Utils.UserPreference;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
  public class ConceptRightsView : NavigationControlItem
  {
    static ConceptRightsView ()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptRightsView), new FrameworkPropertyMetadata(typeof(ConceptRightsView)));
    }

    public override IntlText NavigationMenuTitle { get
    {
var text=      new IntlText("Concept.Components.Wpf.ConceptLoginView.NavigationControl.MenuTitle","Rights");
      return text;
    } }
    public override IntlText NavigationMenuCategory { get{ return NavigationControl.CategoryGeneral;}
}

    private WpfCommand _commandSave;

    public WpfCommand CommandSave
    {
      get
      {
        if (_commandSave == null)
        {
          _commandSave = new WpfCommand();
          // The command is created on first read and then reused, so every binding shares one
          // instance; running it saves the whole RightRepository.Instance.
          _commandSave.Executed += (sender, e) => RightRepository.Instance.Save();
        }
        return _commandSave;
      }
    }
  }
}
