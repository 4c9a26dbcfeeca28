using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Default view of an element that has no view of its own: one editor per property shown in
    /// views (ConceptViewVisible, or serialized) for the subject, each chosen by
    /// ConceptModelWpfUtils.RetrievePropertyEditor.
    /// </summary>
    public class ConceptElementDefaultEditor : Control
    {
        public static readonly DependencyProperty ElementProperty = DependencyProperty.Register("Element", typeof(ConceptElement), typeof(ConceptElementDefaultEditor), new UIPropertyMetadata(null, (s, e) => ((ConceptElementDefaultEditor)s).LoadPropertyEditors()));

        public static readonly DependencyProperty SubjectProperty = DependencyProperty.Register("Subject", typeof(string), typeof(ConceptElementDefaultEditor), new UIPropertyMetadata(string.Empty, (s, e) => ((ConceptElementDefaultEditor)s).LoadPropertyEditors()));

        private readonly ObservableCollection<FrameworkElement> _propertyEditors = new ObservableCollection<FrameworkElement>();

        static ConceptElementDefaultEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptElementDefaultEditor), new FrameworkPropertyMetadata(typeof(ConceptElementDefaultEditor)));
        }

        public ConceptElement Element
        {
            get { return (ConceptElement)GetValue(ElementProperty); }
            set { SetValue(ElementProperty, value); }
        }

        public string Subject
        {
            get { return (string)GetValue(SubjectProperty); }
            set { SetValue(SubjectProperty, value); }
        }

        /// <summary>
        /// The editors of the properties of Element, in declaration order.
        /// </summary>
        public ObservableCollection<FrameworkElement> PropertyEditors
        {
            get { return _propertyEditors; }
        }

        /// <summary>
        /// A property is shown when it is visible in views and declared for the subject (a
        /// property with no subject declaration is shown for every subject). An editor that cannot
        /// be built is replaced by an error editor, so the other properties stay editable. Plugin
        /// classes are synchronized first, as GetView does, so the editors of loaded assemblies
        /// (list, dynamic component, PNG) are found when this editor is shown first.
        /// </summary>
        private void LoadPropertyEditors()
        {
            PropertyEditors.Clear();
            ConceptElement element = Element;
            if (element == null)
                return;

            PluginClassManager.SynchronizeWithLoadedAssembly();

            string subject = Subject ?? string.Empty;
            foreach (PropertyInfo propertyInfo in element.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (propertyInfo.GetIndexParameters().Length > 0 || !ConceptModelUtils.GetAttributeViewVisible(propertyInfo))
                    continue;
                IEnumerable<string> subjects = ConceptModelUtils.GetAttributeSubjects(propertyInfo);
                if (subjects != null && !subjects.Contains(subject))
                    continue;

                Binding valueBinding = new Binding(propertyInfo.Name) { Source = element };
                FrameworkElement propertyEditor;
                try
                {
                    propertyEditor = ConceptModelWpfUtils.RetrievePropertyEditor(element, propertyInfo, ConceptModelUtils.GetAttributeName(propertyInfo), valueBinding, subject);
                }
                catch (Exception exception)
                {
                    propertyEditor = new ConceptElementErrorEditor() { Exception = exception };
                }
                if (propertyEditor != null)
                    PropertyEditors.Add(propertyEditor);
            }
        }
    }
}
