using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents the base chart which can process series like a group
    /// </summary>
    /// <remarks>
    /// Implement <see cref="System.ComponentModel.INotifyPropertyChanged"/> interface for view binding
    /// </remarks>
    public abstract class GroupChart : Chart
    {
        #region Fields
        /// <summary>
        /// Provides DependencyProperty for <see cref="KeyGroups"/> property.
        /// </summary>
        public static readonly DependencyProperty KeyGroupsProperty = DependencyProperty.Register(
                "KeyGroups",
                typeof(IEnumerable<KeyGroup>),
                typeof(GroupChart),
                new UIPropertyMetadata((sender, e) => (sender as GroupChart).OnKeyGroupsPropertyChanged(e)));


        #endregion // Fields

        #region Constructor
        protected GroupChart()
        {
            // Created up front so that UpdateKeyGroups and derived classes can add to it without a
            // null check.
            this.GroupValues = new ObservableCollection<object>();
        }
        #endregion // Constructor

        #region Public properties
        /// <summary>
        /// The key groups
        /// </summary>
        public IEnumerable<KeyGroup> KeyGroups
        {
            get { return (IEnumerable<KeyGroup>)GetValue(KeyGroupsProperty); }
            set { SetValue(KeyGroupsProperty, value); }
        }

        /// <summary>
        /// GroupValues property name
        /// </summary>
        public const string GroupValuesPropertyName = "GroupValues";

        private ObservableCollection<object> _groupValues;

        /// <summary>
        /// Gets or sets the GroupValues property.  This observable property
        /// indicates selected items.
        /// </summary>
        public ObservableCollection<object> GroupValues
        {
            get
            {
                return _groupValues;
            }
            set
            {
                if (_groupValues != value)
                {
                    _groupValues = value;
                    this.DoPropertyChanged(GroupValuesPropertyName);
                }
            }
        }

        #endregion // Public properties

        #region Behavior
        /// <summary>
        /// Detaching before attaching stops a replaced collection from driving updates. Assigning
        /// KeyGroups does not itself rebuild GroupValues; only later collection changes call
        /// UpdateKeyGroups.
        /// </summary>
        private void OnKeyGroupsPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // need to detach?
            if (e.OldValue != null && e.OldValue is System.Collections.Specialized.INotifyCollectionChanged)
            {
                (e.OldValue as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(OnKeyGroupsCollectionChanged);
            }

            // need to attach?
            if (e.NewValue != null && e.NewValue is System.Collections.Specialized.INotifyCollectionChanged)
            {
                (e.NewValue as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(OnKeyGroupsCollectionChanged);
            }
        }

        private void OnKeyGroupsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateKeyGroups();
        }

        protected void UpdateKeyGroups()
        {
            // Clears, then appends one entry per key group and serie; for example, 2
            // groups and 1 serie add 2 entries. KeyGroups must not be null here. ProcessData runs
            // once, after all entries have been added.
            this.GroupValues.Clear();
            foreach (var keyGroup in this.KeyGroups)
            {
                foreach (var serie in this.GetSeries())
                {
                    this.GroupValues.Add(keyGroup.ProcessSerie(serie.KeyValues));
                }
            }

            this.ProcessData();
        }
        #endregion
    }
}
