/*
 * Code-behind for a control whose DataContext is expected to be a RightRepository. It exposes
 * localized texts with the counts of users, groups and rights. The texts are computed on every
 * read, so a DataContextChanged handler raises PropertyChanged for all three. Any other
 * DataContext gives null Rights and counts of 0.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Interaction logic for RightRepositoryEditorUserControl.xaml
	/// </summary>
	public partial class RightRepositoryEditorUserControl : UserControl, INotifyPropertyChanged
	{
		#region Private Methods and Properties
		
		/// <summary>
		/// These strings must match the property names exactly, or bindings will not refresh.
		/// </summary>
		private const string UserTextProperty = "UserText";
		private const string GroupTextProperty = "GroupText";
		private const string RightTextProperty = "RightText";

		public string UserText
		{
			get { return Intl.Format("Concept.Components.Wpf.RightsRepositoryEditor.Users", "There is {0} user(s) in repository", Rights != null ? Rights.Users.Count : 0); }
		}

		public string GroupText
		{
			get { return Intl.Format("Concept.Components.Wpf.RightsRepositoryEditor.Groups", "There is {0} group(s) in repository", Rights != null ? Rights.Groups.Count : 0); }
		}

		public string RightText
		{
			get { return Intl.Format("Concept.Components.Wpf.RightsRepositoryEditor.Right", "There is {0} right(s) in repository", Rights != null ? Rights.Rights.Count : 0); }
		}

		/// <summary>
		/// The `as` cast yields null when the DataContext is missing or of another type.
		/// </summary>
		private RightRepository Rights
		{
			get { return DataContext as RightRepository; }
		}

		#endregion // Private Methods and Properties

		//================================================================	

		#region Constructors

		public RightRepositoryEditorUserControl()
		{
			InitializeComponent();

			// Only a new DataContext refreshes the texts. Adding or removing items inside the
			// current repository raises nothing here.
			this.DataContextChanged += (sender, e) =>
			{
				DoPropertyChanged(UserTextProperty);
				DoPropertyChanged(GroupTextProperty);
				DoPropertyChanged(RightTextProperty);
			};
		}
		#endregion // Constructors

		//================================================================
		#region INotifyPropertyChangedImplementation

		public event PropertyChangedEventHandler PropertyChanged;
		private void DoPropertyChanged(string name)
		{
			// Nothing is raised when no handler is subscribed.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		#endregion INotifyPropertyChangedImplementation

	}
}
