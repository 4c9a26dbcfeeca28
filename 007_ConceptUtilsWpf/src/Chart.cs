using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents the base chart
    /// </summary>
    /// <remarks>
    /// Inherits NotifyPropertyChanged for WPF databinding.
    /// </remarks>
    public abstract class Chart : ControlNotifyPropertyChanged
    {
        #region Fields (public static)

        /// <summary>
        /// This property points determines whether display Legend
        /// </summary>
        public static readonly DependencyProperty LegendVisibilityProperty;
        /// <summary>
        /// This property points path for each value binding
        /// </summary>
        public static readonly DependencyProperty ValueMemberPathProperty;

        /// <summary>
        /// This property points path for each key binding into a <see cref="ChartPoint"/>
        /// </summary>
        /// <seealso cref="ChartPoint"/>
        public static readonly DependencyProperty TitleMemberPathProperty;
        #endregion // Fields (public static)

        #region Behavior (public static)
        /// <summary>
        /// Class constructor
        /// </summary>
        static Chart()
        {
            // Sets up to LegendVisibility property
            LegendVisibilityProperty = DependencyProperty.Register(
                "LegendVisibility",
                typeof(Visibility),
                typeof(Chart),
                new PropertyMetadata(Visibility.Visible));

            // Sets up to ValueMemberPath
            ValueMemberPathProperty = DependencyProperty.Register(
                "ValueMemberPath",
                typeof(string),
                typeof(Chart),
                new UIPropertyMetadata("Value",
                                       ((sender,e) => (sender as Chart).OnMemberPathPropertyChanged(e))));

            // Sets up to TitleMemberPath
            TitleMemberPathProperty = DependencyProperty.Register(
                "TitleMemberPath",
                typeof(string),
                typeof(Chart),
                new UIPropertyMetadata("Title",
                                       ((sender, e) => (sender as Chart).OnMemberPathPropertyChanged(e))));

            // Makes WPF look up the default template keyed by typeof(Chart) in the theme resources
            // instead of using the inherited default style key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));
        }
        #endregion // Behavior (public static)

        #region Properties (public)
        /// <summary>
        /// This property points determines whether display Legend
        /// </summary>
        public Visibility LegendVisibility
        {
            get
            {
                // Defaults to Visible.
                return (Visibility)GetValue(LegendVisibilityProperty);
            }
            set
            {
                SetValue(LegendVisibilityProperty, value);
            }
        }

        /// <summary>
        /// This property points path for each value binding
        /// </summary>
        public string ValueMemberPath
        {
            get
            {
                return (string)GetValue(ValueMemberPathProperty);
            }
            set
            {
                SetValue(ValueMemberPathProperty, value);
            }
        }

        /// <summary>
        /// This property points path for each key binding into a <see cref="ChartPoint"/>
        /// </summary>
        /// <seealso cref="ChartPoint"/>
        public string TitleMemberPath
        {
            get
            {
                return (string)GetValue(TitleMemberPathProperty);
            }
            set
            {
                SetValue(TitleMemberPathProperty, value);
            }
        }
        #endregion // Properties (public)

        #region Behavior (private)
        /// <summary>
        /// Shared by the ValueMemberPath and TitleMemberPath callbacks, whose defaults are Value
        /// and Title. Any change to either path reruns the derived ProcessData synchronously. This
        /// includes a value set from XAML during initialisation, so ProcessData can run before the
        /// data properties are assigned.
        /// </summary>
        private void OnMemberPathPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.ProcessData();
        }
        #endregion // Behavior (private)

        #region Behavior (protected)
        /// <summary>
        /// To implement on inhéritage to get naked series
        /// </summary>
        /// <returns>Base series</returns>
        protected abstract IEnumerable<ChartSerie> GetSeries();

        /// <summary>
        /// to implement on inheritage to process series
        /// </summary>
        protected abstract void ProcessData();

        #endregion
    }
}
