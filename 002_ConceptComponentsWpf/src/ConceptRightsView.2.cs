using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>Contains a view of all rights and userlist.</summary>
    public class ConceptRightsView : NavigationControlItem
    {
        private WpfCommand _commandSave;
        /// <summary>Gets the title of the component inside a navigation menu.</summary>
        public override IntlText NavigationMenuTitle
        {
            get { return new IntlText("Concept.Components.Wpf.ConceptLoginView.NavigationControl.MenuTitle","Rights"); }
        }
        /// <summary>Gets the category of the compenent, to group it into a navigation menu.</summary>
        public override IntlText NavigationMenuCategory
        {
            get { return new IntlText("Concept.Utils.Wpf.NavigationControl.Category.General,","General"); }
        }
        /// <summary>Gets the command that allows to save rights.</summary>
        public WpfCommand CommandSave
        {
            get
            {
                if (_commandSave==null)
                {
                    // Created once, on first read, and reused afterwards.
                    _commandSave = new WpfCommand();
                    // Always saves the global RightRepository.Instance, not the DataContext. No
                    // CanExecuteChecking handler is attached here.
                    _commandSave.Executed+= (sender,e) => RightRepository.Instance.Save();
                }
                return _commandSave;
            }
        }
        /// <summary>Type initializer of the <see cref="ConceptRightsView"/> class.</summary>
        static ConceptRightsView()
        {
            // Lets a theme style keyed on ConceptRightsView supply the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptRightsView), new FrameworkPropertyMetadata(typeof(ConceptRightsView)));
        }
    }
}
