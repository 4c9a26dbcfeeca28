using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	/// <summary />
	internal class SelectFileEditorValidationRule : ValidationRule
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SelectFileEditorValidationRule" /> class.
		/// </summary>
		/// <param name="initialDirectory">The initial directory.</param>
		/// <param name="neededFileExtension">The needed file extension.</param>
		/// <param name="neededFileFilter">The needed file filter.</param>
		public SelectFileEditorValidationRule(String initialDirectory, String neededFileExtension, String neededFileFilter)
		{
			InitialDirectory = initialDirectory;
			NeededFileExtension = neededFileExtension;
			NeededFileFilter = neededFileFilter;
		}

		/// <summary>Gets or sets the initial directory.</summary>
		/// <value>The initial directory.</value>
		public String InitialDirectory { get; set; }

		/// <summary>Gets or sets the needed file extension.</summary>
		/// <value>The needed file extension.</value>
		public String NeededFileExtension { get; set; }

		/// <summary>Gets or sets the needed file filter.</summary>
		/// <value>The needed file filter.</value>
		public String NeededFileFilter { get; set; }

		/// <summary>
		/// When overridden in a derived class, performs validation checks on a value.
		/// </summary>
		/// <param name="value">The value from the binding target to check.</param>
		/// <param name="cultureInfo">The culture to use in this rule.</param>
		/// <returns>A <see cref="T:System.Windows.Controls.ValidationResult" />
		/// object.
		/// </returns>
		public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
		{
			String filepath = (String)value;
			// Taken from the raw input, dot included: "data\\a.csv" gives ".csv". All extension
			// comparisons below are case-sensitive, so ".CSV" does not match ".csv".
			String extension;
			try
			{
				extension = Path.GetExtension(filepath);
			}
			catch (ArgumentException)
			{
				return new ValidationResult(false, new IntlText("Concept.Utils.Wpf.SelectFileEditorValidationRule.ErrorFileNotFound", "The specified file doesn't exist!"));
			}

			Boolean isInvalid = false;
			IntlText invalidReason = null;

			// An empty path is valid, so the field may be left blank.
			if (String.IsNullOrEmpty(filepath))
				return new ValidationResult(true, null);

			var fileUrl = new Uri(filepath, UriKind.RelativeOrAbsolute);
			// A relative path is resolved against InitialDirectory. GetAbsolutePath throws if that
			// directory is null or empty.
			if (!fileUrl.IsAbsoluteUri)
				filepath = GetAbsolutePath(InitialDirectory, filepath);

			if (File.Exists(filepath))
			{
				if (NeededFileFilter != null)
				{
					String[] extensions = GetExtensionFromFilter(NeededFileFilter);
					// A "*.*" entry in the filter turns off the filter check.
					if (!extensions.Any(s => s.Equals(".*")))
					{
						Boolean isValidFilter = false;
						for (int i = 0; i < extensions.Length; i++)
						{
							if (extensions[i] == extension)
							{
								isValidFilter = true;
								break;
							}
						}
						if (!isValidFilter)
						{
							isInvalid = true;
							invalidReason = Intl.Format("Concept.Utils.Wpf.SelectFileEditorValidationRule.ErrorFilterExtension", "The file extension must be one of these : {0}!", GetFormattedExtension(extensions));
						}
					}
				}

				// Runs after the filter check. When both fail, this message replaces the filter
				// message.
				if (NeededFileExtension != null && extension != NeededFileExtension)
				{
					isInvalid = true;
					invalidReason = Intl.Format("Concept.Utils.Wpf.SelectFileEditorValidationRule.ErrorExtension", "The file extension must be : {0}!", NeededFileExtension);
				}
			}
			else
			{
				isInvalid = true;
				invalidReason = new IntlText("Concept.Utils.Wpf.SelectFileEditorValidationRule.ErrorFileNotFound", "The specified file doesn't exist!");
			}

			return new ValidationResult(!isInvalid, invalidReason);
		}

		//Joins the extensions with " | ", like ".xaml | .cpp"
		String GetFormattedExtension(String[] extensions)
		{
			String formattedExtensions = "";
			for (int i = 0; i < extensions.Length; i++)
			{
				formattedExtensions += extensions[i];
				if (i != extensions.Length - 1)
					formattedExtensions += " | ";
			}
			return formattedExtensions;
		}

		String[] GetExtensionFromFilter(String filter)
		{
			// Captures "." followed by letters, digits or "*". "Text|*.txt;*.TXT|All|*.*" yields ".txt",
			// ".TXT", ".*". Duplicates are dropped by exact, case-sensitive match.
			Regex regex = new Regex("\\*(?<Extension>\\.([a-zA-Z0-9]|\\*)+)");
			MatchCollection matchCollection = regex.Matches(filter);
			List<String> extensions = new List<String>();

			foreach (Match match in matchCollection)
			{
				String ext = match.Groups["Extension"].Value;
				if (!extensions.Exists(s => s.Equals(ext)))
					extensions.Add(ext);
			}
			return extensions.ToArray();
		}

		static String GetAbsolutePath(String referencePath, String relativePath)
		{
			if (String.IsNullOrEmpty(referencePath)) throw new ArgumentNullException("referencePath");
			if (String.IsNullOrEmpty(relativePath)) throw new ArgumentNullException("relativePath");

			// The Uri collapses ".." segments, and LocalPath keeps the server part of a share
			// path and is already unescaped.
			var rootUri = new Uri(Path.Combine(referencePath, relativePath), UriKind.RelativeOrAbsolute);
			try
			{
				return Path.GetFullPath(rootUri.LocalPath);
			}
			catch (Exception)
			{
				// If the combined path does not form an absolute Uri, LocalPath throws, and the
				// input is returned as given.
				return relativePath;
			}
		}
	}
}
