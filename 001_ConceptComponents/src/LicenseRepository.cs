/*
 * Keeps one process-wide registry of license objects and of the feature names they currently
 * allow. Features are registered from lists or enum types. Initialize then starts a background
 * thread that validates the licenses after every checkTime interval and rebuilds AllowedFeatures.
 * Licenses sit in two lists, each guarded by a lock on itself: internal ones added in code, and
 * signed files found in LicenseDirectory, which is rescanned only on every fileCheckOnceEvery-th
 * pass. IsAllowed answers from AllowedFeatures, whose changes are forwarded to
 * AllowedFeaturesChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Concept.Model;
using Concept.Utils;
using System.IO;
using System.Collections.ObjectModel;

namespace Concept.Components
{
    public class LicenseRepository : ConceptComponent
    {
        #region static variables

        /// <summary>
        /// Guards creation of the single instance in Instance.
        /// </summary>
        private static readonly object _lockCreateInstance = new object();
        private static LicenseRepository _instance;

        public const string LicenseFileExtension = ".lic";
        public const string LicenseFileFilter = "License (*.lic)|*.lic";
        public const string DefaultLicensesFolder = "Licenses";

        #endregion


        #region private variables

        /// <summary>
        /// Built lazily from AllFeatures by DynamicLicenseCreationData.
        /// </summary>
        private LicenseCreationData _dynamicLicenseCreationData;

        /// <summary>
        /// Licenses added through AddInternalLicense, read by both the check thread and callers;
        /// each access in this class takes a lock on the list itself.
        /// </summary>
        private readonly List<BaseLicense> _internalLicensesThreadShared;
        /// <summary>
        /// Signed license files found in LicenseDirectory by the check thread, locked the same way.
        /// </summary>
        private readonly List<SignedLicenseFile> _signedLicenseFilesThreadShared;

        string _rsaPublicKeyXml;
        RSACryptoServiceProvider _rsaPublicKey;
        /// <summary>
        /// Sleep between two passes of the check thread.
        /// </summary>
        TimeSpan _cyclicCheckLicenseTime;
        /// <summary>
        /// Number of passes per directory rescan; 1 rescans on every pass.
        /// </summary>
        int _fileCheckOnceEvery;
        /// <summary>
        /// Pass counter that is compared with _fileCheckOnceEvery and reset to zero when a rescan
        /// happens.
        /// </summary>
        int _cyclicCheckTimeCount;
        /// <summary>
        /// Set once the check thread has started, so repeated Initialize calls do not start another
        /// thread.
        /// </summary>
        private bool _isInitialised;
        private readonly ObservableCollection<Feature> _allFeatures;

        #endregion

        #region SingleInstance

        public static LicenseRepository Instance
        {
            get
            {
                // Creation happens under the lock, so concurrent first calls still build only one
                // repository.
                lock (_lockCreateInstance)
                {
                    if (_instance == null)
                        _instance = new LicenseRepository();
                }
                return _instance;
            }
        }

        #endregion

        #region constructors

        LicenseRepository()
        {
            AllowedFeatures = new ObservableCollection<string>();
            _allFeatures = new ObservableCollection<Feature>();
            // The default folder is the Licenses subfolder of the application data path.
            // CheckLicenses reads the property on each rescan, so a new value takes effect on the
            // next rescan.
            LicenseDirectory = System.IO.Path.Combine(ConceptUtilsUtils.ApplicationDataPath, DefaultLicensesFolder);
            _internalLicensesThreadShared = new List<BaseLicense>();
            _signedLicenseFilesThreadShared = new List<SignedLicenseFile>();
            AllowedFeaturesChanged = new ConceptWeakEventSource();
            // Every add or remove in AllowedFeatures raises the weak event AllowedFeaturesChanged,
            // including changes made on the check thread.
            AllowedFeatures.CollectionChanged += (sender, e) => AllowedFeaturesChanged.RaiseEvent();
        }

        #endregion

        /// <summary>
        /// Initialisation de la vérification de licenses cycliques dans un thread.
        /// </summary>
        /// <param name="fileCheckOnceEvery">Vérification du tout une fois toutes les fileCheckOnceEvery fois</param>
        public void Initialize(TimeSpan checkTime, Int32 fileCheckOnceEvery = 1)
        {
            // These two values are updated on every call and read by the running thread on its
            // next pass. A later call therefore changes the timing without starting a second
            // thread.
            _fileCheckOnceEvery = fileCheckOnceEvery;
            _cyclicCheckLicenseTime = checkTime;
            if (!_isInitialised)
            {
                // Being a background thread, it does not keep the process alive on exit.
                var t = new Thread(CheckLicensesThreadMain) { IsBackground = true, Name = "Cyclic License Check" };
                t.Start();
                _isInitialised = true;
            }
        }

        /// <summary>
        /// Initialisation de la vérification de licenses cycliques dans un thread.
        /// </summary>
        /// <param name="fileCheckOnceEvery">Vérification du tout une fois toutes les fileCheckOnceEvery fois</param>
        public void Initialize(Type enumFeatures, TimeSpan checkTime, Int32 fileCheckOnceEvery = 1)
        {
            // Each value of the enum is registered as a feature before the checks start.
            RegisterFeatures(enumFeatures);
            Initialize(checkTime, fileCheckOnceEvery);
        }

        /// <summary>
        /// Initialisation de la vérification de licenses cycliques dans un thread.
        /// </summary>
        /// <param name="fileCheckOnceEvery">Vérification du tout une fois toutes les fileCheckOnceEvery fois</param>
        public void Initialize(IEnumerable<Feature> features, TimeSpan checkTime, Int32 fileCheckOnceEvery = 1)
        {
            RegisterFeatures(features);
            Initialize(checkTime, fileCheckOnceEvery);
        }

        #region LicenseCreationData

        /// <summary>
        /// Client mode  : Fichier modèle à copier dans le dossier de licences + accès à la création du fichier de licence pour le client
        /// Rempli dynamiquement avec toutes les features enregistrées
        /// </summary>
        public LicenseCreationData DynamicLicenseCreationData
        {
            get
            {
                // Built on first access, from the features registered at that moment.
                if (_dynamicLicenseCreationData == null)
                {
                    _dynamicLicenseCreationData = new LicenseCreationData(AllFeatures);
                }
                return _dynamicLicenseCreationData;
            }
        }

        /// <summary>
        /// Client mode
        /// </summary>
        public void ExportLicenseCreationData(string filePath)
        {
            // The feature list is refreshed from AllFeatures before each save, not only when the
            // data is first built.
            DynamicLicenseCreationData.RefreshFeatures(AllFeatures);
            DynamicLicenseCreationData.SaveToFile(filePath);
        }

        /// <summary>
        /// Client mode
        /// </summary>
        public void ExportInfosClient(string filePath)
        {
            // Performs the same export as ExportLicenseCreationData.
            this.ExportLicenseCreationData(filePath);
        }

        public string LicenseDirectory { get; set; }

        #endregion

        #region LicensesThreadShared

        public IEnumerable<BaseLicense> AllLicenses
        {
            get
            {
                // Internal licenses come first, then signed files. Each lock is held while the
                // caller iterates that list, so a slow consumer delays the check thread.
                lock (_internalLicensesThreadShared)
                {
                    foreach (var license in _internalLicensesThreadShared)
                        yield return license;
                }

                lock (_signedLicenseFilesThreadShared)
                {
                    foreach (var license in _signedLicenseFilesThreadShared)
                        yield return license;
                }
            }
        }

        public event CollectionChangeEventHandler AllLicensesCollectionChanged;

        public IEnumerable<SignedLicenseFile> SignedLicenseFiles { get { lock (_signedLicenseFilesThreadShared) { return _signedLicenseFilesThreadShared; } } }

        public event CollectionChangeEventHandler SignedLicenseFilesCollectionChanged;

        void DoSignedLicenseFilesCollectionChanged(CollectionChangeAction action, object changedItem)
        {
            // Every signed-file change is also reported on AllLicensesCollectionChanged.
            if (SignedLicenseFilesCollectionChanged != null) SignedLicenseFilesCollectionChanged(this, new CollectionChangeEventArgs(action, changedItem));
            if (AllLicensesCollectionChanged != null) AllLicensesCollectionChanged(this, new CollectionChangeEventArgs(action, changedItem));
        }

        public IEnumerable<BaseLicense> InternalLicenses { get { lock (_internalLicensesThreadShared) { return _internalLicensesThreadShared; } } }

        public event CollectionChangeEventHandler InternalLicensesCollectionChanged;

        void DoInternalLicensesCollectionChanged(CollectionChangeAction action, object changedItem)
        {
            if (InternalLicensesCollectionChanged != null) InternalLicensesCollectionChanged(this, new CollectionChangeEventArgs(action, changedItem));
            if (AllLicensesCollectionChanged != null) AllLicensesCollectionChanged(this, new CollectionChangeEventArgs(action, changedItem));
        }

        public void AddInternalLicense(BaseLicense license)
        {
            // A license already in the list is not added twice, but the Add notification is still
            // raised, after the lock is released.
            lock (_internalLicensesThreadShared) { if (!_internalLicensesThreadShared.Contains(license)) _internalLicensesThreadShared.Add(license); }
            DoInternalLicensesCollectionChanged(CollectionChangeAction.Add, license);
        }

        public void RemoveInternalLicense(BaseLicense license)
        {
            // Removing an absent license leaves the list unchanged, but a Remove notification is
            // still raised.
            lock (_internalLicensesThreadShared) { if (_internalLicensesThreadShared.Contains(license)) _internalLicensesThreadShared.Remove(license); }
            DoInternalLicensesCollectionChanged(CollectionChangeAction.Remove, license);
        }

        #endregion

        #region RsaPublicKeyXml

        /// <summary>
        /// Gets or sets the RSA public key, as XML, used to verify the signed license files.
        /// </summary>
        public String RsaPublicKeyXml
        {
            get { return _rsaPublicKeyXml; }
            set
            {
                if (_rsaPublicKeyXml != value)
                {
                    _rsaPublicKeyXml = value;
                    // Only non-empty XML builds a new key object. Licenses already created in
                    // CheckLicenses keep the key object they were given.
                    if (!String.IsNullOrEmpty(_rsaPublicKeyXml))
                    {
                        _rsaPublicKey = new RSACryptoServiceProvider();
                        // FromXmlString throws on malformed XML, and by then the XML field has
                        // already been updated.
                        _rsaPublicKey.FromXmlString(_rsaPublicKeyXml);
                    }
                }
            }
        }

        #endregion


        private void CheckLicensesThreadMain()
        {
            // Runs for the life of the process; there is no stop condition.
            while (true)
            {
                // Errors are caught inside, so a failing pass does not end the loop.
                CheckLicensesWithErrorHandler();
                Thread.Sleep(_cyclicCheckLicenseTime);
            }
        }

        private void CheckLicensesWithErrorHandler()
        {
            var messages = new MessageCollection();
            try
            {
                CheckLicenses(messages);
            }
            catch (Exception ex)
            {
                // Only the exception message is kept. The pass stops where it failed, so
                // AllowedFeatures is not updated on that pass.
                messages.Add("Unhandled error while loading licenses : " + ex.Message);
            }

            // Messages from the pass are reported once, as one text, through the component
            // controller.
            if ((messages.Count > 0))
                ConceptComponentController.RiseError(this, messages.Text);
        }

        private void CheckLicenses(MessageCollection messages)
        {
            // Rebuilt from scratch on each pass and then compared with AllowedFeatures.
            var allowedFeatures = new List<string>();

            _cyclicCheckTimeCount++;

            // Example: with fileCheckOnceEvery set to 3, the counter reaches 3 on passes 3, 6 and
            // 9 and is reset each time. Other passes skip the directory and the signed files, so
            // allowedFeatures then holds only names from internal licenses.
            if (_cyclicCheckTimeCount == _fileCheckOnceEvery)
            {
                _cyclicCheckTimeCount = 0;

                // The folder is created when missing so that GetFiles below has a folder to read.
                if (!Directory.Exists(LicenseDirectory))
                {
                    Directory.CreateDirectory(LicenseDirectory);
                }

                lock (_signedLicenseFilesThreadShared)
                {
                    // Walking backward lets entries be removed without skipping the next one. A
                    // signed license whose file was deleted leaves the list, and its Remove event
                    // is raised while the lock is held.
                    for (var i = _signedLicenseFilesThreadShared.Count - 1; i >= 0; i--)
                    {
                        if (!File.Exists(_signedLicenseFilesThreadShared[i].FilePath))
                        {
                            SignedLicenseFile removedLicense = null;
                            removedLicense = _signedLicenseFilesThreadShared[i];
                            _signedLicenseFilesThreadShared.Remove(removedLicense);
                            DoSignedLicenseFilesCollectionChanged(CollectionChangeAction.Remove, removedLicense);
                        }
                    }
                }

                // Both .lic and .cxml files in the folder itself count as license files;
                // subfolders are not searched.
                var files = Directory.GetFiles(LicenseDirectory, String.Format("*{0}", LicenseFileExtension));
                var files2 = Directory.GetFiles(LicenseDirectory, String.Format("*{0}", ".cxml"));
                var licenses = files.ToList();
                foreach (var file in files2) licenses.Add(file);

                foreach (var file in licenses)
                {
                    // found stays true only when no tracked license already has this exact path.
                    // Paths are compared as plain strings.
                    bool found = true;
                    lock (_signedLicenseFilesThreadShared)
                    {
                        for (var i = _signedLicenseFilesThreadShared.Count - 1; i >= 0; i--)
                        {
                            if (_signedLicenseFilesThreadShared[i].FilePath == file)
                            {
                                found = false;
                                break;
                            }
                        }
                    }
                    if (found)
                    {
                        // A new file is tracked as an asymmetric signed license with the current
                        // public key. Its contents are loaded and checked later, when
                        // ManageLicense calls Validate.
                        var license = new SignedLicenseFileAsymmetric {FilePath = file, RsaPublicKey = _rsaPublicKey};
                        lock (_signedLicenseFilesThreadShared)
                        {
                            _signedLicenseFilesThreadShared.Add(license);
                        }
                        DoSignedLicenseFilesCollectionChanged(CollectionChangeAction.Add, license);
                    }
                }

                // On a rescan pass every tracked signed file is validated, including the ones just
                // added.
                lock (_signedLicenseFilesThreadShared)
                {
                    foreach (var license in _signedLicenseFilesThreadShared)
                    {
                        ManageLicense(license, allowedFeatures);
                    }
                }
            }

            // Internal licenses are validated on every pass, whatever the counter says.
            lock (_internalLicensesThreadShared)
            {
                foreach (var license in _internalLicensesThreadShared)
                {
                    ManageLicense(license, allowedFeatures);
                }
            }

            // Applied outside the license locks; each change raises CollectionChanged on this
            // background thread.
            CheckFeatureChange(allowedFeatures);
        }

        private void ManageLicense(BaseLicense license, List<string> allowedFeatures)
        {
            // The result is stored on the license so its state can be read later without
            // validating again.
            license.IsValidThreadShared = license.Validate();
            if (license.IsValidThreadShared)
            {
                // Only a valid license adds names, and each name is added once even when several
                // licenses allow it.
                foreach (var allowedFT in license.AllowedFeaturesThreadShared)
                {
                    if (!allowedFeatures.Contains(allowedFT.Name))
                    {
                        allowedFeatures.Add(allowedFT.Name);
                    }
                }
            }
        }

        private void CheckFeatureChange(List<string> newAllowedFeatures)
        {
            // Example: with AllowedFeatures {A, B} and a new list {B, C}, the first loop appends C
            // to give {A, B, C}, then the second loop removes A to give {B, C}. Names present in
            // both lists stay in place and raise no events.
            foreach (var newFeature in newAllowedFeatures)
            {
                bool found = false;
                foreach (var ft in AllowedFeatures)
                {
                    if (ft == newFeature)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) AllowedFeatures.Add(newFeature);
            }
            // The loop runs backward so RemoveAt does not shift entries not yet visited. Here
            // found stays true when the name is absent from the new list, and such a name is
            // removed.
            for (var i = AllowedFeatures.Count - 1; i >= 0; i--)
            {
                bool found = true;
                foreach (var newFeature in newAllowedFeatures)
                {
                    if (newFeature == AllowedFeatures[i])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                    AllowedFeatures.RemoveAt(i);
            }
        }

        /// <summary>
        /// Exposed read-only; new features are added through RegisterFeature.
        /// </summary>
        public IEnumerable<Feature> AllFeatures { get { return _allFeatures; } }
        public ObservableCollection<string> AllowedFeatures { get; private set; }

        public void SetFeatureDescription(Enum featureEnum, string description)
        {
            foreach (Feature featureInfo in AllFeatures)
            {
                // Matches on the name of the enum value. Only the first feature with that name is
                // updated, and an unknown name changes nothing.
                if (featureInfo.Name.Equals(featureEnum.ToString()))
                {
                    featureInfo.Description = description;
                    return;
                }
            }
        }

        public bool IsAllowed(Enum feature)
        {
            // A null feature counts as allowed, as an empty name does below.
            return feature == null || IsAllowed(feature.ToString());
        }

        public bool IsAllowed(string featureName)
        {
            // Allowed means present in AllowedFeatures, i.e. granted by a license found valid on
            // the last check pass.
            return String.IsNullOrEmpty(featureName) || AllowedFeatures.Contains(featureName);
        }

        public ConceptWeakEventSource AllowedFeaturesChanged;

        public Feature GetFeatureFromEnum(Enum feature)
        {
            string featureName = feature.ToString();
            // Returns null when no feature with that name was registered.
            return AllFeatures.FirstOrDefault(f => f.Name == featureName);
        }

        public void RegisterFeature(Feature feature)
        {
            // A name already registered is ignored, so the description from the first registration
            // stays.
            if (AllFeatures.All(f => f.Name != feature.Name)) _allFeatures.Add(feature);
        }

        public void RegisterFeature(string name, string description)
        {
            RegisterFeature(new Feature() { Name = name, Description = description });
        }

        public void RegisterFeatures(IEnumerable<Feature> features)
        {
            foreach (var feature in features) RegisterFeature(feature);
        }

        public void RegisterFeatures(Type featuresEnumType)
        {
            foreach (var enumType in Enum.GetValues(featuresEnumType))
            {
                // Each enum value becomes a feature named after the value and described by the
                // text of its details attribute.
                RegisterFeature(enumType.ToString(), (ConceptUtilsUtils.GetEnumDetailsAttributeText((Enum)enumType)));
            }
        }
    }
}
