/*
 * Edits a list of file names held in the FileNames dependency property by changing that list in
 * place rather than replacing it. CommandAdd opens one shared OpenFileDialog, converts the chosen
 * path according to FilePathType, checks it in TestCanAdd and appends it. CommandRemove checks
 * TestCanDelete, may ask for confirmation, and removes SelectedItem. In-place edits do not change
 * the property value, so both paths call DoPropertyChanged to raise PropertyChanged and refresh
 * the list box. Host code can veto additions and deletions through the CanAdd and CanDelete
 * events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Concept.Utils.Wpf
{
	
	public partial class FileNameArrayEditor : UserControl, INotifyPropertyChanged
	{
		public static readonly DependencyProperty FileNamesProperty =
			DependencyProperty.Register("FileNames", typeof (IList<string>), typeof (FileNameArrayEditor),
			                            new UIPropertyMetadata(null, OnFileNamesChanged));

		public static readonly DependencyProperty SelectedItemProperty =
			DependencyProperty.Register("SelectedItem", typeof (string), typeof (FileNameArrayEditor),
			                            new UIPropertyMetadata(null));

		public static readonly DependencyProperty HasFilenameRemovedProperty =
			DependencyProperty.Register("HasFilenameRemoved", typeof(bool), typeof(FileNameArrayEditor),
										new UIPropertyMetadata(false));

		public const string CategoryFileNameArrayEditor = "Behavior";

		private const string FileNamesPropertyName = "FileNames";

		private WpfCommand _commandAdd;
		private WpfCommand _commandRemove;
		private bool _acceptDuplicates;
		private bool _confirmDelete;
		/// <summary>
		/// Created once in the constructor, so the DefaultExt and Filter set on this control stay
		/// in effect for later adds.
		/// </summary>
		private OpenFileDialog _openFileDialog; 
		private FilePathType _filePathType;
		
		public FileNameArrayEditor()
		{
			InitializeComponent();
			_openFileDialog = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
		}

		public IList<string> FileNames
		{
			get { return (IList<string>) GetValue(FileNamesProperty); }
			set { SetValue(FileNamesProperty, value); }
		}

		public string SelectedItem
		{
			get { return (string) GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		public bool HasFilenameRemoved
		{
			get { return (bool)GetValue(HasFilenameRemovedProperty); }
			set { SetValue(HasFilenameRemovedProperty, value); }
		}

		/// <summary>
		/// Runs only when a different list object is assigned, not when items change inside it. A
		/// non-empty list makes its first item the selection, while a null or empty list leaves
		/// SelectedItem unchanged.
		/// </summary>
		private static void OnFileNamesChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			var fileNameArrayEditor = source as FileNameArrayEditor;
			fileNameArrayEditor.UpdateSelectedItem();
		}

		private void UpdateSelectedItem()
		{
			if (FileNames != null && FileNames.Count > 0)
			{
				SelectedItem = FileNames.First();
			}
		}

		public WpfCommand CommandAdd
		{
			get
			{
				if (_commandAdd == null)
				{
					_commandAdd = new WpfCommand();
					_commandAdd.Executed += delegate { AddNewFile(); };
				}
				return _commandAdd;
			}
		}

		private void AddNewFile()
		{
			bool? result = _openFileDialog.ShowDialog();
			if (result == true)
			{
				string filename;
				// Absolute keeps the dialog path as it is, Relevant and Relative pass it to
				// StringUtils together with the executing assembly's directory, and any other
				// value throws.
				switch (FilePathType)
				{
					case FilePathType.Relevant:
						filename = StringUtils.GetRelevantFilePath(_openFileDialog.FileName, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
						break;

					case FilePathType.Absolute:
						filename = _openFileDialog.FileName;
						break;

					case FilePathType.Relative:
						filename = StringUtils.GetRelativeFilePath(_openFileDialog.FileName, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
						break;

					default:
						throw new ConceptException("Invalid FilePathType");
				}

				// FileNames must already hold a list here, because the name is added to it; the
				// selection then moves to the last entry, which is the name just added.
				if (TestCanAdd(filename))
				{
					FileNames.Add(filename);
					DoPropertyChanged(FileNamesPropertyName);
					SelectedItem = FileNames.Last();
				}
				else
				{
					ConceptMessage.ShowWarning(Intl.Format("Concept.Utils.Wpf.FileNameArrayEditor.CannotAdd",
					                                       "Cannot add '{0}' to the list.", filename));
				}
			}
		}

        /// <summary>
        /// An empty name is always refused, and so is a name already found by IndexOf unless
        /// AcceptDuplicates is set. Only then are CanAdd handlers asked, starting from Ok = true;
        /// every handler shares one args object, so the value left in Ok by the last one decides.
        /// </summary>
        private bool TestCanAdd(string fileName)
		{
			if (fileName.Length > 0)
			{
				bool bReturn;
				if (_acceptDuplicates)
				{
					bReturn = true;
				}
				else
				{
					bReturn = FileNames.IndexOf(fileName) == -1;
				}

				if (bReturn && CanAdd != null)
				{
					var args = new StringArrayEditorTestEventArgs();
					args.CurrentValue = null;
					args.NewValue = fileName;
					args.Ok = true;
					CanAdd(this, args);
					bReturn = args.Ok;
				}

				return bReturn;
			}

			return false;
		}

		public WpfCommand CommandRemove
		{
			get
			{
				if (_commandRemove == null)
				{
					_commandRemove = new WpfCommand();
					// The command consults this handler before running, and Cancel is set when
					// TestCanDelete refuses, which covers both no selection and a CanDelete veto.
					_commandRemove.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
					{
						e.Cancel = !TestCanDelete();
					};
					_commandRemove.Executed += delegate { RemoveFilename(); };
				}

				return _commandRemove;
			}
		}

		private void RemoveFilename()
		{
			// With ConfirmDelete set, only a No answer stops the removal.
			if (ConfirmDelete && (ConceptMessage.Show(Intl.Format("Concept.Utils.Wpf.FileNameArrayEditor.ConfirmDelete",
			                                                      "Do you really want to delete \"{0}\" ?", SelectedItem),
			                                          Intl.Confirmation, MessageBoxButton.YesNo,
			                                          MessageBoxImage.Question) == MessageBoxResult.No))
			{
				return;
			}

			// The entry is found by value, so with duplicates the first equal entry is removed,
			// and a selection not in the list does nothing.
			var index = FileNames.IndexOf(SelectedItem);
			if (index < 0)
			{
				return;
			}

			FileNames.RemoveAt(index);
			// Keeps the selection at the same position, or on the new last item: removing index 2
			// of three items leaves two, so index becomes 1. When the list is now empty,
			// SelectedItem is not changed.
			if (index >= FileNames.Count)
			{
				index = FileNames.Count - 1;
			}
			
			DoPropertyChanged(FileNamesPropertyName);
			if (FileNames.Count > 0)
			{
				SelectedItem = FileNames[index];
			}

			HasFilenameRemoved = true;
		}

		/// <summary>
		/// A selection is required; CanDelete handlers get it as CurrentValue and can clear Ok to
		/// refuse.
		/// </summary>
		private bool TestCanDelete()
		{
			bool bReturn = false;
			if (SelectedItem != null)
			{
				bReturn = true;

				if (CanDelete != null)
				{
					var args = new StringArrayEditorTestEventArgs();
					args.CurrentValue = SelectedItem;
					args.NewValue = null;
					args.Ok = true;
					CanDelete(this, args);
					bReturn = args.Ok;
				}
			}

			return bReturn;
		}

		[Category(CategoryFileNameArrayEditor)]
		[DefaultValue(false)]
		public bool AcceptDuplicates
		{
			get { return _acceptDuplicates; }
			set { _acceptDuplicates = value; }
		}

		[Category(CategoryFileNameArrayEditor)]
		[DefaultValue(false)]
		public bool ConfirmDelete
		{
			get { return _confirmDelete; }
			set { _confirmDelete = value; }
		}

		[Category(CategoryFileNameArrayEditor)]
		[DefaultValue(false)]
		public string DefaultExt
		{
			get { return _openFileDialog.DefaultExt; }
			set { _openFileDialog.DefaultExt = value; }
		}

		[Category(CategoryFileNameArrayEditor), DefaultValue(null), Description("Filter for file selection.")]
		public string Filter
		{
			get { return _openFileDialog.Filter; }
			set { _openFileDialog.Filter = value; }
		}

		public FilePathType FilePathType
		{
			get { return _filePathType; }
			set { _filePathType = value; }
		}

		public event StringArrayEditorTestEventHandler CanAdd;
		public event StringArrayEditorTestEventHandler CanDelete;
		
		/// <summary>
		/// FileNames needs a manual list box refresh because items added or removed in place raise
		/// no dependency property change.
		/// </summary>
		private void DoPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		    if (propertyName == FileNamesPropertyName)
		    {
		        listBox.Items.Refresh();
		    }
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
