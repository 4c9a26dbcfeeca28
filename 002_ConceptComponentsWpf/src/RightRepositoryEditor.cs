/*
 * Shows how many users, groups and rights the RightRepository set as DataContext holds, as three
 * localized sentences. Each text is computed on every read from Rights, which is null when
 * DataContext is anything else, giving a count of 0. The counts themselves are not observed, so
 * PropertyChanged is raised for all three texts only when DataContext changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>Repository of rights.</summary>
    [ConceptView(typeof(RightRepository))]
    public class RightRepositoryEditor : ContentControl, INotifyPropertyChanged
    {
        /// <summary>
        /// These strings must equal the property names below, or bindings will not refresh when
        /// DataContext changes.
        /// </summary>
        private const string UserTextProperty = "UserText";
        private const string GroupTextProperty = "GroupText";
        private const string RightTextProperty="RightText";

        static RightRepositoryEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RightRepositoryEditor), new FrameworkPropertyMetadata(typeof(RightRepositoryEditor)));
        }

        /// <summary>Builds a new instance of editor.</summary>
        public RightRepositoryEditor()
        {
            // A new DataContext may be a different repository or none, so all three texts are
            // announced as changed.
            DataContextChanged+= (sender,e) =>
                {
                                     DoPropertyChanged(UserTextProperty);
                                     DoPropertyChanged(GroupTextProperty);
                                     DoPropertyChanged(RightTextProperty);
                };
        }

        /// <summary>Gets a description of the number of users in the control.</summary>
        public string UserText
        {
            get
            {
                // Example: a repository with 3 users passes 3 as the {0} argument, so the default
                // text reads "There is 3 user(s) in repository".
                return Intl.Format(
                    "Concept.Components.Wpf.RightsRepositoryEditor.Users",
                    "There is {0} user(s) in repository", 
                    (Rights!=null)? Rights.Users.Count : 0);
            }
        }
        /// <summary>Gets a description of the number of groups in the control.</summary>
        public string GroupText
        {
            get
            {
                return Intl.Format(
                    "Concept.Components.Wpf.RightsRepositoryEditor.Groups",
                    "There is {0} group(s) in repository", 
                    (Rights!=null)? Rights.Groups.Count : 0);
            }
        }
        /// <summary>Gets a description of the number of right in the control.</summary>
        public string RightText
        {
            get
            {
                return Intl.Format(
                    "Concept.Components.Wpf.RightsRepositoryEditor.Right",
                    "There is {0} right(s) in repository", 
                    (Rights!=null)? Rights.Rights.Count : 0);
            }
        }
        /// <summary>Gets the current rights.</summary>
        private RightRepository Rights
        {
            // The as-cast yields null for a DataContext that is not a repository instead of
            // throwing.
            get { return DataContext as RightRepository; }
        }

        /// <summary>Triggered when a property changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void DoPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
