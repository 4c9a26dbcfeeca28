/*
 * List editor for ConceptDynamicList that changes only how items are added to the base
 * ConceptListEditor. Add passes the list, the categorization flag, the factory set, the selection
 * view size and CanEdit to ConceptModelWpfUtils.AddInConceptDynamicList, then selects the element
 * that call returns. Factories is filled on the first Add with every factory the list accepts for
 * its ItemType and is kept after that. Any other list type makes Add throw NotSupportedException.
 */
using System;
using Concept.Utils;
using Concept.Utils.Wpf;
using System.Windows;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// WPF control that allows editing a ConceptDynamicList or creating a new one
    /// </summary>
    [ConceptView(typeof(ConceptDynamicList), "ConceptList")]
    public class ConceptDynamicListEditor : ConceptListEditor
    {
        /// <summary>
        /// Registered without metadata, so it defaults to false. It is forwarded unchanged to
        /// AddInConceptDynamicList.
        /// </summary>
        public static readonly DependencyProperty AreFactoriesCategorizedProperty = DependencyProperty.Register("AreFactoriesCategorized", typeof(bool), typeof(ConceptDynamicListEditor));

        public static readonly DependencyProperty FactoriesProperty = DependencyProperty.Register("Factories", typeof(ConceptFactories), typeof(ConceptDynamicListEditor), new UIPropertyMetadata(null));

        public bool AreFactoriesCategorized
        {
            get { return (bool)GetValue(AreFactoriesCategorizedProperty); }
            set { SetValue(AreFactoriesCategorizedProperty, value); }
        }

        public ConceptFactories Factories
        {
            get { return (ConceptFactories)GetValue(FactoriesProperty); }
            set { SetValue(FactoriesProperty, value); }
        }

        /// <summary>
        /// Size of the factory selection view used by Add, with defaults of 500 by 250.
        /// </summary>
        public static readonly DependencyProperty SelectionViewWidthProperty = DependencyProperty.Register("SelectionViewWidth", typeof(double), typeof(ConceptDynamicListEditor), new PropertyMetadata(500.0));
        public static readonly DependencyProperty SelectionViewHeightProperty = DependencyProperty.Register("SelectionViewHeight", typeof(double), typeof(ConceptDynamicListEditor), new PropertyMetadata(250.0));

        public double SelectionViewWidth
        {
            get { return (double)GetValue(SelectionViewWidthProperty); }
            set { SetValue(SelectionViewWidthProperty, value); }
        }

        public double SelectionViewHeight
        {
            get { return (double)GetValue(SelectionViewHeightProperty); }
            set { SetValue(SelectionViewHeightProperty, value); }
        }

        /// <summary>
        /// Points the default style key at this type, so the control uses its own template rather
        /// than the base editor's.
        /// </summary>
        static ConceptDynamicListEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptDynamicListEditor), new FrameworkPropertyMetadata(typeof(ConceptDynamicListEditor)));
        }

        protected override void Add()
        {
            var dynamicList = ConceptList as ConceptDynamicList;
            if (dynamicList != null)
            {
                // A null result means nothing was added, so the current selection stays as it is.
                var elem = ConceptModelWpfUtils.AddInConceptDynamicList(dynamicList, AreFactoriesCategorized, InternalFactories, SelectionViewWidth, SelectionViewHeight, CanEdit);
                if (elem != null)
                    SelectItem(elem);
            }
            else
                throw new NotSupportedException("The following type '" + ConceptList.GetType().Name + "' is not supported in ConceptDynamicListEditor");
        }

        private ConceptFactories InternalFactories
        {
            // Caches into the Factories dependency property on first use. The lookup uses the list
            // and its ItemType, so ConceptList must be set.
            get { return Factories ?? (Factories = ConceptModelUtils.AllAcceptedConceptFactories(ConceptList, ConceptList.ItemType)); }
        }
    }
}
