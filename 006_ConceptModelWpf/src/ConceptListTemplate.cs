/*
 * Holds a bindable description of a list layout: a localized display name, an icon element, and
 * the WPF panel and item templates. Each setter returns early when given the reference it already
 * holds, and otherwise stores the value and raises PropertyChanged with that property's name
 * constant so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
    public class ConceptListTemplate : INotifyPropertyChanged
    {
        #region Constants

        public const String DisplayNamePropertyName = "DisplayName";
        public const String IconPropertyName = "Icon";


        #endregion

        #region Member variables
        
        #endregion

        #region Properties

        /// <summary>
        /// Read from DisplayName's default text with no change notification of its own, so a null
        /// DisplayName makes this getter throw.
        /// </summary>
        public String Name => DisplayName.DefaultText;

        public IntlText DisplayName
        {
            get => this.displayName;
            set
            {
                // Casting both sides to object forces a reference comparison and skips any
                // equality operator IntlText may define, so a distinct but equal instance still
                // counts as a change.
                if ((object)this.displayName == (object)value)
                    return;
                this.displayName = value;
                this.DoPropertyChanged(DisplayNamePropertyName);
            }
        }

        public UIElement Icon
        {
            get { return this.icon; }
            set
            {
                if (this.icon == value)
                    return;
                this.icon = value;
                this.DoPropertyChanged(IconPropertyName);
            }
        }

        public System.Windows.Controls.ItemsPanelTemplate ItemsPanelTemplate
        {
            get { return this.itemsPanelTemplate; }
            set
            {
                if (this.itemsPanelTemplate == value)
                    return;
                this.itemsPanelTemplate = value;
                this.DoPropertyChanged(ItemsPanelTemplatePropertyName);
            }
        }

        public System.Windows.DataTemplate ItemTemplate
        {
            get { return this.itemTemplate; }
            set
            {
                if (this.itemTemplate == value)
                    return;
                this.itemTemplate = value;
                this.DoPropertyChanged(ItemTemplatePropertyName);
            }
        }

        public const string ItemsPanelTemplatePropertyName = "ItemsPanelTemplate";

        public const string ItemTemplatePropertyName = "ItemTemplate";

        private IntlText displayName;

        private UIElement icon;

        private System.Windows.Controls.ItemsPanelTemplate itemsPanelTemplate;

        private System.Windows.DataTemplate itemTemplate;
        #endregion

        #region Methods

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The event is raised only when a handler is attached; the name passed must match a
        /// property name so bindings refresh the right target.
        /// </summary>
        private void DoPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
