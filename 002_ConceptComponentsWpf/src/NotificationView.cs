using System;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Collections.Specialized;
using Concept.Utils.Wpf;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// User Interface for Notifications
    /// </summary>
    public class NotificationView : ItemsControl, INotifyPropertyChanged
    {
        // Dependency properties definition
        /// <summary>Used for <see cref="IsOver"/> dependency property</summary>
        public static readonly DependencyProperty IsOverProperty =
            DependencyProperty.Register("IsOver", typeof(bool), typeof(NotificationView), new UIPropertyMetadata(true));

        /// <summary>Used for <see cref="ExpandDirection"/> dependency property</summary>
        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty.Register("ExpandDirection", typeof(ExpandDirection), typeof(NotificationView), new UIPropertyMetadata(ExpandDirection.Down));

        /// <summary>Used for <see cref="IsResumeVisible"/> dependency property</summary>
        public static readonly DependencyProperty IsResumeVisibleProperty =
            DependencyProperty.Register("IsResumeVisible", typeof(bool), typeof(NotificationView), new UIPropertyMetadata(false));

        /// <summary>Used for <see cref="EntryChoice"/> dependency property</summary>
        public static readonly DependencyProperty EntryChoiceProperty =
            DependencyProperty.Register("EntryChoice", typeof(EntriesChoices), typeof(NotificationView), new UIPropertyMetadata(EntriesChoices.LastEntry));

        /// <summary>Name of the <see cref="HeaderContent"/> property</summary>
        public const string HeaderContentPropertyName = "HeaderContent";

        /// <summary>Size by default of a <see cref="NotificationItem"/></summary>
        public const double DefaultItemSize = 30;

        // private members
        private Grid _upperGrid;
        private NotificationBar _notificationBar;

        /// <summary>
        /// Static constructor
        /// </summary>
        static NotificationView()
        {
            // Overrides default style key which is constant for a type
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NotificationView), new FrameworkPropertyMetadata(typeof(NotificationView)));
        }
        
        /// <summary>
        /// Gets the header content regarding to the <see cref="ItemsControl.Items"/> property
        /// to display the first <see cref="INotifiable"/> setting in <see cref="ItemsControl.Items"/>
        /// </summary>
        public FrameworkElement HeaderContent
        {
            get
            {
                if (this.Items.Count > 0)
                {
                    if (EntryChoice == EntriesChoices.HighestPriority)
                    {
                        var list = new List<INotifiable>();

                        list.AddRange(Items.OfType<INotifiable>());
                        // The order comes from how INotifiable items compare to each other.
                        // List.Sort is not stable, so items that compare equal may come out in any
                        // order.
                        list.Sort();

                        // Items must hold at least one INotifiable here, because First throws on
                        // an empty list.
                        return (list.First() as INotifiable).View as FrameworkElement;
                    }
                    else
                        return (this.Items[this.Items.Count - 1] as INotifiable).View as FrameworkElement;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// True if the mouse is over <see cref="ItemsControl.Items"/>
        /// </summary>
        public bool IsOver
        {
            get { return (bool)GetValue(IsOverProperty); }
            set { SetValue(IsOverProperty, value); }
        }

        /// <summary>
        /// Direction of expansion of <see cref="ItemsControl.Items"/>
        /// </summary>
        public ExpandDirection ExpandDirection
        {
            get { return (ExpandDirection)GetValue(ExpandDirectionProperty); }
            set { SetValue(ExpandDirectionProperty, value); }
        }

        /// <summary>
        /// True if we can resume <see cref="ItemsControl.Items"/> to one following the <see cref="ExpandDirection"/> parameter
        /// </summary>
        public bool IsResumeVisible
        {
            get { return (bool)GetValue(IsResumeVisibleProperty); }
            set { SetValue(IsResumeVisibleProperty, value); }
        }

        /// <summary>
        /// Determine the way to choose a <see cref="HeaderContent"/>.
        /// </summary>
        public EntriesChoices EntryChoice
        {
            get { return (EntriesChoices)GetValue(EntryChoiceProperty); }
            set { SetValue(EntryChoiceProperty, value); }
        }

        /// <summary>
        /// Event raised when the <see cref="ControlTemplate"/> is applied
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both template parts are optional. A missing part, or one of another type, gives
            // null, and then the click-to-close and open behaviour is skipped.
            this._upperGrid = this.GetTemplateChild("UpperGrid") as Grid;
            if (this._upperGrid != null)
                this._upperGrid.MouseLeftButtonDown += new MouseButtonEventHandler(UpperGrid_MouseLeftButtonDown);

            this._notificationBar = this.GetTemplateChild("NotificationBar") as NotificationBar;
        }

        /// <summary>
        /// Event raised when an item has been added to the underlying collection
        /// </summary>
        /// <param name="e"></param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Concept.Components.Wpf.Messages.Notification.Open", Justification = "It must be done this way instead of using Messages file")]
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // HeaderContent is computed from Items and has no stored value, so bindings only see a
            // new header when this event is raised.
            DoPropertyChanged(HeaderContentPropertyName);

            // open notification if needed
            if (this._notificationBar != null)
            {
                // Only the first new item is checked, and its height is used as the row height for
                // the whole list.
                if (e.NewItems != null && e.NewItems.Count > 0 && e.NewItems[0] is INotifiable)
                {
                    var itemHeight = (e.NewItems[0] as INotifiable).View.Height;

                    // Height is NaN when it was never set. Equals is used because NaN == NaN is
                    // false.
                    if (itemHeight.Equals(double.NaN))
                        itemHeight = DefaultItemSize;

                    // Example: 3 items of height 30 give 3*30 + (2*30+1) = 151, capped at
                    // MaxHeight + 61. MaxHeight defaults to infinity, so the cap only applies when
                    // it is set.
                    this._notificationBar.Open(Math.Min(this.MaxHeight + 61, this.Items.Count * itemHeight + (2 * itemHeight + 1)));
                }
            }

            // close notification if there is no more items
            if (this.Items.Count == 0 && this._notificationBar != null)
                this._notificationBar.Close();
        }

        /// <summary>
        /// Event raised when the <see cref="ItemsControl.ItemsSource"/> is changed
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            // Swapping the whole source replaces every item, so the header must be recomputed here
            // as well.
            DoPropertyChanged(HeaderContentPropertyName);
        }

        /// <summary>
        /// Event raised when the mouse is clicked on the upperGrid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpperGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the upper grid only closes an open bar and never opens it.
            if (this._notificationBar != null)
                if (this._notificationBar.IsOpen)
                    _notificationBar.Close();
        }


        /// <summary>
        /// Dependency property storing collection to allow binding with view <see cref="Commands"/> in dedicated templates
        /// </summary>
        public static readonly DependencyProperty CommandsProperty = DependencyProperty.Register("Commands", typeof(IEnumerable<ApplicationFunctionCommand>), typeof(NotificationView));
        /// <summary>
        /// Poperty storing commands to bind them to thir view in dedicated templates
        /// </summary>
        public IEnumerable<ApplicationFunctionCommand> Commands
        {
            get { return (IEnumerable<ApplicationFunctionCommand>)GetValue(CommandsProperty); }
            set { SetValue(CommandsProperty, value); }
        }


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event raised when a dependency property is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Do the property changed
        /// </summary>
        /// <param name="propertyName"></param>
        private void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
