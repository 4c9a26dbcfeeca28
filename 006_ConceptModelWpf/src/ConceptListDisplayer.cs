using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Concept.Utils;
using Concept.Utils.Wpf;
using static Concept.Utils.UserPreference;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Shows a list of elements or factories with one of the list templates
    /// (ConceptModelWpfUtils.ConceptObjectListDefaultListTemplates), grouped by category when
    /// IsCategorized. The chosen template is kept in the user preferences under
    /// UserPreferenceName.
    /// </summary>
    public class ConceptListDisplayer : ControlNotifyPropertyChanged
    {
        /// <summary>
        /// Label of the check box that groups the items by category.
        /// </summary>
        public static readonly IntlText CategoriesText = new IntlText("Concept.Model.Wpf.ConceptListDisplayer.Categories", "Categories");

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ConceptListDisplayer), new UIPropertyMetadata(null, (s, e) => ((ConceptListDisplayer)s).UpdateItemsView()));

        /// <summary>
        /// Two-way by default, so the selection made in the list flows back to the bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(ConceptListDisplayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsCategorizableProperty = DependencyProperty.Register("IsCategorizable", typeof(bool), typeof(ConceptListDisplayer), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsCategorizedProperty = DependencyProperty.Register("IsCategorized", typeof(bool), typeof(ConceptListDisplayer), new UIPropertyMetadata(false, (s, e) => ((ConceptListDisplayer)s).UpdateItemsView()));

        public static readonly DependencyProperty UserPreferenceNameProperty = DependencyProperty.Register("UserPreferenceName", typeof(string), typeof(ConceptListDisplayer), new UIPropertyMetadata(null, (s, e) => ((ConceptListDisplayer)s).LoadCurrentListTemplate()));

        public const string ItemsViewPropertyName = "ItemsView";
        public const string CurrentListTemplatePropertyName = "CurrentListTemplate";

        private ListCollectionView _itemsView;
        private ConceptListTemplate _currentListTemplate;

        static ConceptListDisplayer()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptListDisplayer), new FrameworkPropertyMetadata(typeof(ConceptListDisplayer)));
        }

        public ConceptListDisplayer()
        {
            LoadCurrentListTemplate();
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Whether the user may switch the grouping by category.
        /// </summary>
        public bool IsCategorizable
        {
            get { return (bool)GetValue(IsCategorizableProperty); }
            set { SetValue(IsCategorizableProperty, value); }
        }

        public bool IsCategorized
        {
            get { return (bool)GetValue(IsCategorizedProperty); }
            set { SetValue(IsCategorizedProperty, value); }
        }

        public string UserPreferenceName
        {
            get { return (string)GetValue(UserPreferenceNameProperty); }
            set { SetValue(UserPreferenceNameProperty, value); }
        }

        /// <summary>
        /// The items as shown: a view over ItemsSource, grouped by category when IsCategorized.
        /// </summary>
        public ListCollectionView ItemsView
        {
            get { return _itemsView; }
            private set
            {
                _itemsView = value;
                DoPropertyChanged(ItemsViewPropertyName);
            }
        }

        public ObservableCollection<ConceptListTemplate> ListTemplates
        {
            get { return ConceptModelWpfUtils.ConceptObjectListDefaultListTemplates; }
        }

        /// <summary>
        /// The template the items are shown with; a change is stored in the user preferences.
        /// </summary>
        public ConceptListTemplate CurrentListTemplate
        {
            get { return _currentListTemplate; }
            set
            {
                if (_currentListTemplate != value)
                {
                    _currentListTemplate = value;
                    if (!string.IsNullOrEmpty(UserPreferenceName) && value != null)
                        UserOptions.WriteString(UserPreferenceName + "_ListTemplate", value.Name);
                    DoPropertyChanged(CurrentListTemplatePropertyName);
                }
            }
        }

        /// <summary>
        /// Takes the template stored under UserPreferenceName, else the first one.
        /// </summary>
        private void LoadCurrentListTemplate()
        {
            string name = string.IsNullOrEmpty(UserPreferenceName) ? null : UserOptions.ReadString(UserPreferenceName + "_ListTemplate", null);
            _currentListTemplate = ListTemplates.FirstOrDefault(t => t.Name == name) ?? ListTemplates.FirstOrDefault();
            DoPropertyChanged(CurrentListTemplatePropertyName);
        }

        private void UpdateItemsView()
        {
            if (ItemsSource == null)
            {
                ItemsView = null;
                return;
            }
            ListCollectionView view = new ListCollectionView(ItemsSource as IList ?? ItemsSource.Cast<object>().ToList());
            if (IsCategorized)
                view.GroupDescriptions.Add(new PropertyGroupDescription(null, new CategoryConverter()));
            ItemsView = view;
        }

        /// <summary>
        /// Gives the category name of an element or a factory (ConceptCategory attribute).
        /// </summary>
        private class CategoryConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value == null ? string.Empty : ConceptModelUtils.GetAttributeCategory(value).ToString();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Image of an item of the list templates: SmallImage() of an element or a factory, their
    /// LargeImage() with the parameter "Large", none for any other item.
    /// </summary>
    public class ConceptListItemToImageConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool large = "Large".Equals(parameter);
            if (value is ConceptElement)
                return large ? ((ConceptElement)value).LargeImage() : ((ConceptElement)value).SmallImage();
            if (value is ConceptFactory)
                return large ? ((ConceptFactory)value).LargeImage() : ((ConceptFactory)value).SmallImage();
            return null;
        }
    }
}
