using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Concept.Utils.Wpf
{
	/// <summary>Select file editor</summary>
	public class SelectFileEditor : StringEditor
	{
		#region Attributes

		const double DefaultColumnValueMinWidth = 300d;

		#endregion

		#region Dependency Properties

		/// <summary>Gets or sets the file extension</summary>
		public static readonly DependencyProperty FileExtensionProperty = DependencyProperty.Register("FileExtension", typeof(String), typeof(SelectFileEditor),
		new UIPropertyMetadata());

		/// <summary>Gets or sets the file filter</summary>
		public static readonly DependencyProperty FileFilterProperty = DependencyProperty.Register("FileFilter", typeof(String), typeof(SelectFileEditor),
		new UIPropertyMetadata());

		/// <summary>Gets or sets the default initial directory when the file browser is opened</summary>
		public static readonly DependencyProperty InitialDirectoryProperty = DependencyProperty.Register("InitialDirectory", typeof(String), typeof(SelectFileEditor),
		new PropertyMetadata(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), InitialDirectoryChanged));

		/// <summary>Gets or sets if the url is an absolute url or not</summary>
		public static readonly DependencyProperty IsRelativeModeProperty = DependencyProperty.Register("IsRelativeMode", typeof(Boolean), typeof(SelectFileEditor),
		 new PropertyMetadata(false));

		#endregion

		#region Properties

		/// <summary>Gets the base validation rule</summary>
		public override ValidationRule BaseValidationRule
		{
			get
			{
				// Built once from the values present at first access. Afterwards only
				// InitialDirectory is passed on to it, through InitialDirectoryChanged; later
				// FileExtension or FileFilter values do not reach it.
				return _baseValidationRule ?? (_baseValidationRule = new SelectFileEditorValidationRule(InitialDirectory, FileExtension, FileFilter));
			}
		}

		/// <summary>Gets the command to open the dialog to select the file</summary>
		public WpfCommand OpenFileDialogCommand
		{
			get
			{
				if (_openFileDialogCommand == null)
				{
					_openFileDialogCommand = new WpfCommand();
					_openFileDialogCommand.Executed += (s, e) =>
					{
						var dialog = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
						dialog.InitialDirectory = InitialDirectory;
						dialog.DefaultExt = FileExtension;
						dialog.Filter = FileFilter;
						// A cancelled dialog leaves Value unchanged.
						if (dialog.ShowDialog() == true)
						{
							// A relative path is stored against InitialDirectory, the same
							// directory the validation rule resolves it against.
							if (IsRelativeMode)
								Value = StringUtils.GetRelativeFilePath(dialog.FileName, InitialDirectory);
							else
								Value = dialog.FileName;
						}
					};
				}

				return _openFileDialogCommand;
			}
		}

		#region property Category & Description

		/// <summary>Gets or sets the file extension that the control will use</summary>
		[Category("Common Properties"), Description("The file extension that the control will use")]
		public String FileExtension
		{
			get { return (String)GetValue(FileExtensionProperty); }
			set { SetValue(FileExtensionProperty, value); }
		}

		/// <summary>Gets or sets the file filter that the control will use</summary>
		[Category("Common Properties"), Description("The file filter that the control will use")]
		public String FileFilter
		{
			get { return (String)GetValue(FileFilterProperty); }
			set { SetValue(FileFilterProperty, value); }
		}

		/// <summary>Gets or sets the initial directory that the control will use</summary>
		[Category("Common Properties"), Description("The initial directory that the control will use")]
		public String InitialDirectory
		{
			get { return (String)GetValue(InitialDirectoryProperty); }
			set { SetValue(InitialDirectoryProperty, value); }
		}

		/// <summary>
		/// The default InitialDirectory is the folder of the running executable, read once when the
		/// type is initialised. A rule not yet created is left alone, as it reads the directory when
		/// built. A null new directory is not passed on, so the rule keeps the previous one.
		/// </summary>
		static void InitialDirectoryChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			SelectFileEditor selectFileEditor = dependencyObject as SelectFileEditor;
			if (selectFileEditor != null)
			{
				SelectFileEditorValidationRule rule = selectFileEditor._baseValidationRule as SelectFileEditorValidationRule;
				if ((rule != null) && (dependencyPropertyChangedEventArgs.NewValue != null))
				{
					rule.InitialDirectory = dependencyPropertyChangedEventArgs.NewValue.ToString();
				}
			}
		}

		/// <summary>Gets or sets if the url is an absolute url or not</summary>
		[Category("Common Properties"), Description("Indicates if the path is relative to InitialDirectory")]
		public Boolean IsRelativeMode
		{
			get { return (Boolean)GetValue(IsRelativeModeProperty); }
			set { SetValue(IsRelativeModeProperty, value); }
		}

		#endregion

		#endregion

		#region Constructeur

		/// <summary>
		/// Initializes static members of the <see cref="SelectFileEditor"/> class.
		/// </summary>
		static SelectFileEditor()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectFileEditor), new FrameworkPropertyMetadata(typeof(SelectFileEditor)));
			// An empty string rather than null. The validation rule accepts an empty path.
			ValueProperty.OverrideMetadata(typeof(SelectFileEditor), new FrameworkPropertyMetadata(String.Empty));
			// The value column is wider than StringEditor's 120 to fit file paths.
			ColumnValueMinWidthProperty.OverrideMetadata(typeof(SelectFileEditor), new FrameworkPropertyMetadata(DefaultColumnValueMinWidth));
			ValueAlignmentProperty.OverrideMetadata(typeof(SelectFileEditor), new FrameworkPropertyMetadata(HorizontalAlignment.Right));
		}

		#endregion

		#region Fields

		ValidationRule _baseValidationRule = null;
		WpfCommand _openFileDialogCommand = null;

		#endregion
	}
}
