using System;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;
using Concept.Model;
using System.ComponentModel;
using Concept.Utils;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// A control that allow edition of user, group so on.
    /// </summary>
    public class RightsEditor : ContentControl
    {
        #region Dependances Properties

        /// <summary>
        /// Gets or sets the repository of rights from witch we can manipulate users, groups and rights.
        /// </summary>
        [Obsolete("This property is no more used!")]
        public static readonly DependencyProperty RepositoryProperty =
            DependencyProperty.Register("Repository", typeof(RightsEditor), typeof(RightsEditor), new PropertyMetadata(null));
        #endregion Dependances Properties

        #region Properties

        /// <summary>
        /// Gets or sets the rights repository.
        /// </summary>
        /// <value>
        /// The rights repository.
        /// </value>
        [Obsolete("This property is no more used!")]
        public RightsEditor Repository
        {
            get { return (RightsEditor)GetValue(RepositoryProperty); }
            set { SetValue(RepositoryProperty, value); }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="RightsEditor" /> class.
        /// </summary>
        static RightsEditor()
        {
            // Makes the control pick up the theme style keyed by its own type instead of the
            // ContentControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RightsEditor), new FrameworkPropertyMetadata(typeof(RightsEditor)));
        }
        #endregion Constructors
    }

    /// <summary>
    /// A control that allow edition of a RightsRepository.
    /// </summary>
    [ConceptView(typeof(RightRepository))]
    public class RightRepositoryEditor : ContentControl, INotifyPropertyChanged
    {
        /// <summary>
        /// These strings must match the property names below, or bindings will not see the change
        /// notifications.
        /// </summary>
        private const string UserTextProperty = "UserText";
        private const string GroupTextProperty = "GroupText";
        private const string RightTextProperty = "RightText";
        /// <summary>
        /// Initializes the <see cref="RightRepositoryEditor" /> class.
        /// </summary>
        static RightRepositoryEditor()
        {
            // Makes the control pick up the theme style keyed by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RightRepositoryEditor), new FrameworkPropertyMetadata(typeof(RightRepositoryEditor)));
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="RightRepositoryEditor" /> class.
        /// </summary>
        public RightRepositoryEditor()
        {
            // The three texts are computed from DataContext, so they are re-announced when it
            // changes. Additions to the repository's collections afterwards raise no change here.
            DataContextChanged += (sender, e) =>
            {
                DoPropertyChanged(UserTextProperty);
                DoPropertyChanged(GroupTextProperty);
                DoPropertyChanged(RightTextProperty);
            };
        }

        #region property UserText

        /// <summary>
        /// Gets the user text.
        /// </summary>
        public string UserText
        {
            get
            {
                // Shows 0 when the DataContext is null or is not a RightRepository.
                return Intl.Format("Concept.Components.Wpf.RightsRepositoryEditor.Users", "There is {0} user(s) in repository", Rights != null ? Rights.Users.Count : 0);
            }
        }
        #endregion property UserText

        #region property GroupText

        /// <summary>
        /// Gets the group text.
        /// </summary>
        public string GroupText
        {
            get
            {
                return Intl.Format("Concept.Components.Wpf.RightsRepositoryEditor.Groups", "There is {0} group(s) in repository", Rights != null ? Rights.Groups.Count : 0);
            }
        }
        #endregion property GroupText

        #region property RightText

        /// <summary>
        /// Gets the right text.
        /// </summary>
        public string RightText
        {
            get
            {
                return Intl.Format("Concept.Components.Wpf.RightsRepositoryEditor.Right", "There is {0} right(s) in repository", Rights != null ? Rights.Rights.Count : 0);
            }
        }
        #endregion property RightText

        private RightRepository Rights
        {
            // Any other DataContext type yields null, which the text properties turn into counts
            // of 0.
            get { return DataContext as RightRepository; }
        }
        private void DoPropertyChanged(string name) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
