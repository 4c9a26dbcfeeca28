/*
 * Shows a stack of notification items in an ItemsControl, with a header taken from those items and
 * a notification bar taken from the template. HeaderContent is computed on each read, so whenever
 * the items or the items source change, the control raises PropertyChanged for it and bindings
 * read it again. Once no INotifiable items remain, an open bar is closed. Clicking the upper grid
 * part also closes the bar. Template parts are only looked up in OnApplyTemplate, so
 * NotificationBar stays null until then, and each handler checks for that.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf {
    ///<summary>
    /// Control a stack of notifications.
    ///</summary>
    [TemplatePart(Name = "PART_NotificationBar", Type = typeof(NotificationBar))]
    public class NotificationView : ItemsControl, INotifyPropertyChanged {
        /// <summary>
        /// Passed to DoPropertyChanged; it must match the HeaderContent property name, or bindings
        /// on HeaderContent will not refresh.
        /// </summary>
        public const string HeaderContentPropertyName = "HeaderContent";
        #region Properties

        #region HeaderContent

        public const double DefaultItemSize = 30.0;


        /// <summary>
        /// Gets the header 
        /// </summary>
        public FrameworkElement HeaderContent {
            // Null when there are no items. HighestPriority shows the first INotifiable after the
            // default sort. Otherwise the last item, the newest one added, is shown.
            get {
                if (Items.Count > 0) {
                    if (EntryChoice == EntriesChoices.HighestPriority) {
                        // Items that are not INotifiable are left out of this copy, so sorting
                        // does not change the order of Items itself.
                        var tmp = new System.Collections.Generic.List<INotifiable>();
                        tmp.AddRange(Items.OfType<INotifiable>());
                        // The order comes from the default comparer for INotifiable.
                        tmp.Sort();
                        // First throws if Items is not empty but holds no INotifiable.
                        return tmp.First().View;
                    }
                    // The cast throws if the last item is not an INotifiable.
                    return ((INotifiable)Items[Items.Count - 1]).View;
                }
                return null;
            }
        }


        #endregion

        #region NotificationBar
        /// <summary>
        /// Control for display content
        /// </summary>
        public NotificationBar NotificationBar { get; private set; }
        #endregion

        #region IsOver

        public bool IsOver {
            get { return (bool)GetValue(IsOverProperty); }
            set { SetValue(IsOverProperty, value); }
        }
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly DependencyProperty IsOverProperty =
            DependencyProperty.Register("IsOver", typeof(bool), typeof(NotificationView), new UIPropertyMetadata(true));
        #endregion

        #region ExpandDirection

        /// <summary>
        /// Gets or sets the ExpandDirection property.
        /// </summary>
        public ExpandDirection ExpandDirection {
            get { return (ExpandDirection)GetValue(ExpandDirectionProperty); }
            set { SetValue(ExpandDirectionProperty, value); }
        }

        /// <summary>
        /// Identifies the ExpandDirection dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty.Register("ExpandDirection", typeof(ExpandDirection), typeof(NotificationView), new UIPropertyMetadata(ExpandDirection.Down));

        #endregion

        #region IsResumeVisible
        public bool IsResumeVisible {
            get { return (bool)GetValue(IsResumeVisibleProperty); }
            set { SetValue(IsResumeVisibleProperty, value); }
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsResumeVisibleProperty =
            DependencyProperty.Register("IsResumeVisible", typeof(bool), typeof(NotificationView), new UIPropertyMetadata(false));



        #endregion

        #region EntryChoice
        public EntriesChoices EntryChoice {
            get { return (EntriesChoices)GetValue(EntryChoiceProperty); }
            set { SetValue(EntryChoiceProperty, value); }
        }

        /// <summary>
        /// Defaults to LastEntry, so the header shows the newest item unless this is set to
        /// HighestPriority.
        /// </summary>
        public static readonly DependencyProperty EntryChoiceProperty =
            DependencyProperty.Register("EntryChoice", typeof(EntriesChoices), typeof(NotificationView), new UIPropertyMetadata(EntriesChoices.LastEntry));
        #endregion

        #endregion

        #region Constructors
        static NotificationView() {
            // Points the default style key at this type, so the theme style for NotificationView
            // supplies the template and its named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NotificationView), new FrameworkPropertyMetadata(typeof(NotificationView)));
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Held so the mouse handler can be attached to the grid of the applied template.
        /// </summary>
        private Grid _upperGrid;

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // GetTemplateChild returns null when the part is missing, and the check below then
            // skips the subscription.
            _upperGrid = (Grid)GetTemplateChild("PART_UpperGrid");
            if (_upperGrid != null) {
                _upperGrid.MouseLeftButtonDown += UpperGrid_MouseLeftButtonDown;
            }
            // Stays null if the template has no PART_NotificationBar; the other handlers check for
            // this.
            NotificationBar = (NotificationBar)GetTemplateChild("PART_NotificationBar");
        }


        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            base.OnItemsChanged(e);
            // HeaderContent has no dependency property behind it, so this event is the only way
            // bindings learn that it changed.
            DoPropertyChanged( HeaderContentPropertyName );
            // Checks for INotifiable items rather than Count, so a list that holds only other
            // objects still closes the bar.
            if (NotificationBar != null && !Items.OfType<INotifiable>().Any()) {
                NotificationBar.Close();
            }
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue) {
            base.OnItemsSourceChanged(oldValue, newValue);
            DoPropertyChanged(HeaderContentPropertyName);
        }

        private void UpperGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (NotificationBar != null && NotificationBar.IsOpen) {
                NotificationBar.Close();
            }
        }

        #endregion

        public IEnumerable<ApplicationFunctionCommand> Commands {
            get { return (IEnumerable<ApplicationFunctionCommand>)GetValue(CommandsProperty); }
            set { SetValue(CommandsProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so the default value is null.
        /// </summary>
        public static readonly DependencyProperty CommandsProperty =
            DependencyProperty.Register("Commands", typeof(IEnumerable<ApplicationFunctionCommand>), typeof(NotificationView));

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Only HeaderContentPropertyName is raised through here.
        /// </summary>
        private void DoPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
