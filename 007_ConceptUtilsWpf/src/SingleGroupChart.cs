/*
 * Feeds a single KeyValues source into the group chart. Assigning KeyValues, or changing a
 * collection that raises CollectionChanged, rebuilds GroupValues. If there are no key groups, each
 * item is copied as it is; otherwise UpdateKeyGroups builds the entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Collections.Specialized;

namespace Concept.Utils.Wpf
{
    public abstract class SingleGroupChart : GroupChart
    {
        #region Sources
        /// <summary>
        /// Provides DependencyProperty for <see cref="KeyValues"/> property.
        /// </summary>
        public static readonly DependencyProperty KeyValuesProperty = DependencyProperty.Register(
                "KeyValues",
                typeof(IEnumerable),
                typeof(SingleGroupChart),
                new UIPropertyMetadata((sender,e) => (sender as SingleGroupChart).OnKeyValuesPropertyChanged(e)));

        /// <summary>
        /// Datasource to build the charts series
        /// </summary>
        public IEnumerable KeyValues
        {
            get { return (IEnumerable)GetValue(KeyValuesProperty); }
            set { SetValue(KeyValuesProperty, value); }
        }

        /// <summary>
        /// Yields exactly one serie, wrapping the current KeyValues. UpdateKeyGroups therefore adds
        /// one entry per key group; for example, 3 groups give 3 entries.
        /// </summary>
        protected override IEnumerable<ChartSerie> GetSeries()
        {
            yield return new ChartSerie(this.KeyValues);
        }

        private void OnKeyValuesPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The old collection is detached before the new one is attached, so a replaced
            // collection no longer triggers rebuilds. A null value fails both type checks.
            if (e.OldValue is INotifyCollectionChanged)
            {
                (e.OldValue as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(OnKeyValuesCollectionChanged);
            }

            if (e.NewValue is INotifyCollectionChanged)
            {
                (e.NewValue as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(OnKeyValuesCollectionChanged);
            }

            // A new source rebuilds immediately, even when it does not raise CollectionChanged.
            this.ManageKeyValueChange();
        }

        private void OnKeyValuesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any collection change rebuilds the whole GroupValues list rather than applying the
            // single change.
            this.ManageKeyValueChange();
        }

        private void ManageKeyValueChange()
        {
            // Cleared first so that a null KeyValues leaves the list empty, and then ProcessData
            // is not called.
            this.GroupValues.Clear();

            if (this.KeyValues != null)
            {
                // With no key groups, the raw items stand in for group values in their original
                // order.
                if (this.KeyGroups == null)
                {
                    foreach (var item in this.KeyValues)
                        this.GroupValues.Add(item);
                    this.ProcessData();
                }
                else
                {
                    // UpdateKeyGroups clears GroupValues again, so clearing it above does no harm.
                    this.UpdateKeyGroups();
                }
            }
        }
        #endregion // Sources
    }
}
