/*
 * Base for licenses kept in a file. It holds the creation data, the linked allowed features and a
 * list of validation checks. Validate reloads the object from FilePath through the abstract
 * loader, then runs each validation check and leaves a failure text in
 * FailureDescriptionThreadShared. The public load and save overloads only decide whether a subject
 * is passed to the abstract methods that subclasses implement.
 */
using System.Collections.Generic;
using System.IO;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    [ConceptSmallImage(typeof(SignedLicenseFile), "Images/SignedLicenseFile16x16.png")]
    [ConceptLargeImage(typeof(SignedLicenseFile), "Images/SignedLicenseFile32x32.png")]
    public abstract class SignedLicenseFile : BaseLicense
    {
        #region LicenseCreationData

        public const string LicenseCreationDataPropertyName = "LicenseCreationData";
        LicenseCreationData _licenseCreationData;
        [ConceptAutoCreate]
        public LicenseCreationData LicenseCreationData
        {
            get { return _licenseCreationData; }
            set
            {
                // Compared by reference, so assigning the same object again raises no change
                // event.
                if (!ReferenceEquals(_licenseCreationData, value))
                {
                    _licenseCreationData = value;
                    DoPropertyChanged(LicenseCreationDataPropertyName);
                }
            }
        }

        #endregion

        #region AllowedFeaturesLinks

        [ConceptAutoCreate]
        public AllowedFeaturesLinks AllowedFeaturesLinks { get; set; }

        #endregion

        #region ValidationChecks

        [ConceptAutoCreate]
        public ValidationChecks ValidationChecks
        {
            get;
            set;
        }

        #endregion

        #region LicenseNameThreadShared

        public const string LicenseNameThreadSharedPropertyName = "LicenseNameThreadShared";
        string _licenseNameThreadShared;

        public string LicenseNameThreadShared
        {
            get { return _licenseNameThreadShared; }
            set
            {
                if (_licenseNameThreadShared != value)
                {
                    _licenseNameThreadShared = value;
                    // Raised as a thread-shared change because FilePath, and so this name, is set
                    // on the license check thread.
                    DoThreadSharedPropertyChanged(LicenseNameThreadSharedPropertyName);
                }
            }
        }

        #endregion

        #region FilePath

        string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath != value)
                {
                    _filePath = value;
                    // The display name follows the path: Licenses/client.lic gives client.
                    LicenseNameThreadShared = System.IO.Path.GetFileNameWithoutExtension(_filePath);
                }
            }
        }

        #endregion

        #region AllowedFeaturesThreadShared

        /// <summary>
        /// The allowed features are the references in AllowedFeaturesLinks as left by the last
        /// load.
        /// </summary>
        public override IEnumerable<Feature> AllowedFeaturesThreadShared { get { return AllowedFeaturesLinks.References; } }

        #endregion

        #region Validate

        public override bool Validate()
        {
            bool returnValue = true;

            string failureDesc = string.Empty;

            // With an empty path nothing is loaded, and the checks run on the current in-memory
            // state.
            if (!string.IsNullOrEmpty(FilePath))
            {
                var msgs = new MessageCollection();
                // Reloading on each call means edits to the file count from the next check.
                LoadFromFile(FilePath, PluginClassManager.AllFactories, msgs);

                if (msgs.Count > 0)
                {
                    returnValue = false;
                    // Only the first load message becomes the failure text.
                    failureDesc = msgs[0];
                }
            }

            // Checks run only after a clean load. Each failing check appends its type name, e.g. "
            // - Validation Check failed : ValidationCheckDateInterval".
            if (returnValue)
            {
                foreach (var validationFile in ValidationChecks)
                {
                    ValidationCheckState validationCheckState = validationFile.Validate();
                    if (!validationCheckState.IsValid)
                    {
                        returnValue = false;
                        failureDesc = failureDesc + " - Validation Check failed : " + validationFile.GetType().Name;
                    }
                }
            }
            // Written on every call, so a success resets an earlier failure text to empty.
            FailureDescriptionThreadShared = failureDesc;
            return returnValue;
        }

        #endregion

        #region LoadFromFile

        public override void LoadFromFile(string fileName, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // useSubject is false here, so the subject keeps its empty default.
            LoadFromFile(fileName, factories, messageCollector, false);
        }

        public override void LoadFromFile(string fileName, ConceptFactories factories, IMessageCollector messageCollector, string subject)
        {
            // useSubject is true here, and the given subject is passed on.
            LoadFromFile(fileName, factories, messageCollector, true, subject);
        }

        protected abstract void LoadFromFile(string fileName, ConceptFactories factories, IMessageCollector messageCollector, bool useSubject, string subject = "");

        #endregion

        #region SaveToFile

        public override void SaveToFile(string fileName)
        {
            // Routed like LoadFromFile: no subject in this overload, the given subject in the next
            // one.
            SaveToFile(fileName, false);
        }

        public override void SaveToFile(string fileName, string subject)
        {
            SaveToFile(fileName, true, subject);
        }

        protected abstract void SaveToFile(string fileName, bool useSubjet, string subject = "");

        #endregion

        #region ExportToFile

        public abstract bool ExportToFileAndCheck(string licenseFilePath);

        #endregion

    }
}
