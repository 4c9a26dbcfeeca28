/*
 * Lets the user pick an RSA key size, with change notification for bindings, and on a button click
 * asks where to save, then passes the size, the chosen file name without extension and its path to
 * EncryptionUtils.GenerateRsaKeys.
 */
namespace RsaKeyGenerator
{
	using System.ComponentModel;
	using System.IO;
	using System.Windows;

	using Concept.Utils;
	using Concept.Utils.Wpf;

	using Microsoft.Win32;

	// ----------------------------------------------------------------------
	public partial class App : Application
	{
	}

	// ----------------------------------------------------------------------
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		private const int DefaultRsaKeySize = 2048;

		public const string RsaKeySizePropertyName = "RsaKeySize";
		private int _rsaKeySize;
		public int RsaKeySize
		{
			get
			{
				return _rsaKeySize;
			}
			set
			{
				// The event is raised only on a real change, so setting the same size again stays
				// silent.
				if (_rsaKeySize != value) {
					_rsaKeySize = value;
					DoPropertyChanged(RsaKeySizePropertyName);
				}
			}
		}

		public MainWindow()
		{
			InitializeComponent();
			// This runs after InitializeComponent, so anything bound there sees 2048 through the
			// change event.
			RsaKeySize = DefaultRsaKeySize;
		}

		private void ButtonGenerateRsaKeys_Click(object sender, RoutedEventArgs e)
		{
			var dialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();

			dialog.Filter = "Xml Rsa Key File (*.xml)|*.xml";

			if (dialog.ShowDialog() == true)
			{
				// For a chosen "keys.xml", fileName is "keys", and the message lists
				// keys_Public.xml and keys_Private.xml.
				var fileName = Path.GetFileNameWithoutExtension(dialog.FileName);
				var path = dialog.FileName.ExtractFilePath();

				EncryptionUtils.GenerateRsaKeys(RsaKeySize, fileName, path);

				MessageBox.Show(string.Concat("2 RSA Key files have been created under the names :\n - ",
						fileName, "_Public.xml\n - ", fileName, "_Private.xml\nin ", path));
			}
		}

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		private void DoPropertyChanged(string propertyName)
		{
			// A local copy keeps a handler removed between the check and the call from causing a
			// null call.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion // INotifyPropertyChanged Members
	}
}
