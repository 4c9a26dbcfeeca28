using System.Windows;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// WPF control that allows editing a ConceptStaticList
    /// </summary>
    [ConceptView(typeof(ConceptStaticList), "ConceptList")]
    public class ConceptStaticListEditor : ConceptListEditor
    {
        static ConceptStaticListEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptStaticListEditor), new FrameworkPropertyMetadata(typeof(ConceptStaticListEditor)));
        }

        /// <summary>
        /// A static list has one ElementFactory, so the new item is created without a choice of
        /// type. A null result (edit cancelled) selects nothing.
        /// </summary>
        protected override void Add()
        {
            var elem = ((ConceptStaticList)ConceptList).AddInConceptStaticList(CanEdit);
            if (elem != null)
                SelectItem(elem);
        }
    }
}
