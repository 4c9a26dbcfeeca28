/*
 * Checks whether a signed license for this library's product and release is present and unexpired,
 * and creates such signed license files. CheckApplicationStartUp runs once: in debug mode it reads
 * the SDK licenses from a shared folder, otherwise the runtime license, and when none is valid it
 * starts a timer that rechecks and finally ends the process. License files are XML with four
 * fields, written through XmlAdvancedDataStore with a private RSA key and read back with the
 * public key from resources. Check results, the accepted license fields and the warning text live
 * in static properties shared by all callers.
 */
namespace Concept.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Timers;
    using System.Xml;
    using Concept.Utils.Properties;

    public static class ConceptLicenseUtils
    {
        #region File Extension
        /// <summary>
        /// Appended to the root element name when writing in CreateLicenseFile, and used as the
        /// search pattern "*" plus extension when scanning the SDK folder.
        /// </summary>
        public const string LicenseFileExtension = ".clic";
        public const string LicenseFileFilter = "Concept Hmi License File (*.clic)|*.clic";
        #endregion

        #region Sdk License Information
        /// <summary>
        /// Joined to SdkLicenseFolderPath only by the obsolete SdkLicenseFilePath, which the
        /// obsolete parameterless TestCheckSdkLicense reads.
        /// </summary>
        [Obsolete("This constant will be removed on future release, please use the folder specified by 'SdkLicenseFolderPath'.")]
        public const string SdkLicenseFileName = "ConceptHmi.Sdk.clic";
        public const string SdkExtensionToCheck = "SDK";
        #endregion

        #region RunTime License Information
        /// <summary>
        /// A relative name, so File.Exists in GetLicenseXmlDocument resolves the default runtime
        /// license against the process working directory.
        /// </summary>
        public const string RunTimeLicenseFileName = "ConceptHmi.RunTime.clic";
        public const string RunTimeExtensionToCheck = "RunTime";
        #endregion

        #region Product Information
        /// <summary>
        /// Lazy caches: null or empty counts as not yet read, so the value is recomputed on each
        /// access until it becomes non-empty.
        /// </summary>
        private static string _productNameToCheck;

        private static string _releaseVersionToCheck;

        #region Read-Only Property

        /// <summary>
        /// The suffixed names are only used by the CreateCurrent* methods; CheckLicenseDocument
        /// compares a license's product name with ProductNameToCheck, not with these values.
        /// </summary>
        public static string SdkProductNameToCheck
        {
            get
            {
                return ProductNameToCheck + " " + SdkExtensionToCheck;
            }
        }

        public static string RunTimeProductNameToCheck
        {
            get
            {
                return ProductNameToCheck + " " + RunTimeExtensionToCheck;
            }
        }

        /// <summary>
        /// Read from the AssemblyProductAttribute of the assembly that declares
        /// ConceptLicenseUtils, through AssemblyInfoReader.
        /// </summary>
        public static string ProductNameToCheck
        {
            get
            {
                if (string.IsNullOrEmpty(_productNameToCheck))
                {
                    _productNameToCheck =
                        AssemblyInfoReader.GetCustomAssemblyAttribute<AssemblyProductAttribute>(
                            assembly => assembly.Product, typeof(ConceptLicenseUtils));
                }

                return _productNameToCheck;
            }
        }

        public static string ReleaseVersionToCheck
        {
            get
            {
                if (string.IsNullOrEmpty(_releaseVersionToCheck))
                {
                    var assembly = Assembly.GetExecutingAssembly();
                    _releaseVersionToCheck =
                        string.Format("{0}.{1}.{2}.{3}",
                            assembly.GetName().Version.Major,
                            assembly.GetName().Version.Minor,
                            assembly.GetName().Version.Revision,
                            assembly.GetName().Version.Build);
                }

                return _releaseVersionToCheck;
            }
        }

        #endregion

        #endregion

        #region Ki

        /// <summary>
        /// Element names of the four license fields, shared by CreateLicenseFile and every reader
        /// so that writing and reading agree.
        /// </summary>
        private const string ProductNameKey = "ProductName";
        private const string ReleaseVersionKey = "ReleaseVersion";
        private const string CompanyNameKey = "CompanyName";
        private const string ValidityDateKey = "ValidityDate";

        /// <summary>
        /// Root element names; they also form the file name in CreateLicenseFile and are the filter
        /// that tells runtime from SDK documents when reading.
        /// </summary>
        private const string RunTimeLicenseName = "ConceptHmi.RunTime";
        private const string SdkLicenseName = "ConceptHmi.Sdk";

        /// <summary>
        /// Middle segment of the SDK license folder under the common application data directory.
        /// </summary>
        private const string FolderName = "Evnelin";

        /// <summary>
        /// The 60 minutes drive TestTimeLeft; the timer in CheckApplicationStartUp waits 55 minutes
        /// and then 5 more in CheckLicenseTimer_Elapsed, reaching the same total.
        /// </summary>
        private const int TestTimeExitAppWithoutRunTimeLicense = 60; //minutes
        private const int TestTimeLastNotificationWithoutRunTimeLicense = 5; //minutes

        #endregion

        #region License Properties

        private static bool _isLicenseValid;

        /// <summary>
        /// Reading first runs the one-time start-up check, so the first read may load licenses,
        /// raise LicenseCheckFailed and start the recheck timer. Writing stores the value without
        /// triggering that check.
        /// </summary>
        public static bool IsLicenseValid
        {
            get
            {
                CheckApplicationStartUp();
                return _isLicenseValid;
            }

            set { _isLicenseValid = value; }
        }

        public static TimeSpan TestTimeLeft
        {
            get
            {
                // _applicationStartupDate is set in CheckApplicationStartUp; read before that it
                // is DateTime.MinValue and the result is a large negative span. Example: 12
                // minutes after start-up, 60 − 12 = 48 minutes remain.
                TimeSpan timeElapsed = DateTime.Now - _applicationStartupDate;
                var timeLeft = TimeSpan.FromMinutes(TestTimeExitAppWithoutRunTimeLicense) - timeElapsed;
                return timeLeft;
            }
        }

        /// <summary>
        /// Empty after a check that accepts a license with state updating on; otherwise set by
        /// WarnInvalidLicense to the three-line demo notice.
        /// </summary>
        public static string LicenseError { get; private set; }

        /// <summary>
        /// Raised with a null sender when the start-up check fails and again on the first failed
        /// recheck; a second failed recheck exits instead of raising it.
        /// </summary>
        public static event EventHandler LicenseCheckFailed;

        #endregion

        #region License Informations

        /// <summary>
        /// Written only by CheckLicenseDocument for an accepted license with state updating on, so
        /// they keep the fields of the last accepted document.
        /// </summary>
        public static String ProductName { get; private set; }

        public static String ReleaseVersion { get; private set; }

        public static String CompanyName { get; private set; }

        public static DateTime ValidityDate { get; private set; }

        #endregion

        #region Methods

        public static void CheckApplicationStartUp()
        {
            if (ApplicationStartUpCheckDone == false)
            {
                // Set before checking because the IsLicenseValid getter read just below calls this
                // method again; with the flag already true that call returns at once instead of
                // recursing.
                ApplicationStartUpCheckDone = true;

                // Recorded before CheckLicenses because WarnInvalidLicense, reached through it on
                // failure, uses TestTimeLeft to show the remaining minutes.
                _applicationStartupDate = DateTime.Now;

                IsLicenseValid = CheckLicenses();

                if (IsLicenseValid == false)
                {
                    // Created only when the first check fails; 3,300,000 ms is 55 minutes, the
                    // first of two waits that together span TestTimeExitAppWithoutRunTimeLicense.
                    // System.Timers.Timer raises Elapsed on a thread pool thread, so rechecks run
                    // alongside the application.
                    _checkLicenseTimer = new System.Timers.Timer(3300000 /*55 minutes*/);
                    _checkLicenseTimer.Elapsed += CheckLicenseTimer_Elapsed;
                    _checkLicenseTimer.Start();

                    // Handlers must be attached to LicenseCheckFailed before the first
                    // IsLicenseValid read or CheckApplicationStartUp call to receive this start-up
                    // notification.
                    ThrowLicenseCheckFailed();
                }
            }
        }

        public static bool ApplicationStartUpCheckDone { get; private set; }

        #endregion

        #region Creating License

        private static string _sdkLicenseDataPath;
        [Obsolete("This property will be removed on future release, please use the following property 'SdkLicenseFolderPath'.")]
        public static string SdkLicenseFilePath
        {
            get
            {
                // Cached after the first access, which also creates the folder through
                // SdkLicenseFolderPath.
                if (string.IsNullOrEmpty(_sdkLicenseDataPath))
                {
                    _sdkLicenseDataPath = Path.Combine(SdkLicenseFolderPath, SdkLicenseFileName);
                }

                return _sdkLicenseDataPath;
            }
        }

        private static string _sdkLicenseFolderPath;
        public static string SdkLicenseFolderPath
        {
            get
            {
                if (string.IsNullOrEmpty(_sdkLicenseFolderPath))
                {
                    // Common application data, then FolderName, then a product subfolder; created
                    // on first access, with any messages from CreateDirectory collected into a
                    // collection that is then dropped.
                    _sdkLicenseFolderPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), FolderName,
                        "Concept Hmi");

                    ConceptUtilsUtils.CreateDirectory(_sdkLicenseFolderPath, false, new MessageCollection());
                }

                return _sdkLicenseFolderPath;
            }
        }

        /// <summary>
        /// When set, the license it holds is checked in addition to the files in
        /// SdkLicenseFolderPath, yielded first and without the root element filter.
        /// </summary>
        public static Stream SdkLicenseFileStream { get; set; }

        /// <summary>
        /// This method creates the license file of current Concept HMI version for SDK.
        /// </summary>
        /// <param name="rsaPrivateKey">Concept private key.</param>
        /// <param name="folderPath">Folder path of license file.</param>
        /// <param name="companyName">Company name.</param>
        /// <param name="validityDate">License validity date.</param>
        public static void CreateCurrentSdkLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string folderPath, string companyName, DateTime validityDate)
        {
            // Fills in the product name with the SDK suffix and the version taken from this
            // assembly.
            CreateSdkLicenseFile(rsaPrivateKey, folderPath, SdkProductNameToCheck, ReleaseVersionToCheck, companyName,validityDate);
        }

        /// <summary>
        /// This method generates an Concept Sdk license file.
        /// </summary>
        /// <param name="rsaPrivateKey">Concept private key.</param>
        /// <param name="folderPath">Folder path of license file.</param>
        /// <param name="productName">Product name.</param>
        /// <param name="releaseVersion">Release version.</param>
        /// <param name="companyName">Company name.</param>
        /// <param name="validityDate">License validity date.</param>
        public static void CreateSdkLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string folderPath, string productName, string releaseVersion, string companyName, DateTime validityDate)
        {
            CreateLicenseFile(rsaPrivateKey, SdkLicenseName, folderPath, productName, releaseVersion, companyName, validityDate);
        }

        /// <summary>
        /// This method creates the license file of current Concept HMI version for RunTime.
        /// </summary>
        /// <param name="rsaPrivateKey">Concept private key.</param>
        /// <param name="folderPath">Folder path of license file.</param>
        /// <param name="companyName">Company name.</param>
        /// <param name="validityDate">License validity date.</param>
        public static void CreateCurrentRuntimeLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string folderPath, string companyName, DateTime validityDate)
        {
            CreateRuntimeLicenseFile(rsaPrivateKey, folderPath, RunTimeProductNameToCheck, ReleaseVersionToCheck, companyName, validityDate);
        }

        /// <summary>
        /// This method generates an Concept Runtime license file.
        /// </summary>
        /// <param name="rsaPrivateKey">Concept private key.</param>
        /// <param name="folderPath">Folder path of license file.</param>
        /// <param name="productName">Product name.</param>
        /// <param name="releaseVersion">Release version.</param>
        /// <param name="companyName">Company name.</param>
        /// <param name="validityDate">License validity date.</param>
        public static void CreateRuntimeLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string folderPath, string productName, string releaseVersion, string companyName, DateTime validityDate)
        {
            CreateLicenseFile(rsaPrivateKey, RunTimeLicenseName, folderPath, productName, releaseVersion, companyName, validityDate);
        }

        /// <summary>
        /// Builds the four-field XML under a root element named licenseName, then hands it to an
        /// XmlAdvancedDataStore holding the private key, which saves it as folderPath plus
        /// licenseName plus LicenseFileExtension.
        /// </summary>
        private static void CreateLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string licenseName, string folderPath, string productName, string releaseVersion, string companyName, DateTime validityDate)
        {
            //generate the xml
            XmlDocument licenseXml = new XmlDocument();
            XmlNode rootNode = licenseXml.AppendChild(licenseXml.CreateElement(licenseName));
            rootNode.AppendChild(licenseXml.CreateElement(ProductNameKey)).InnerText = productName;
            rootNode.AppendChild(licenseXml.CreateElement(ReleaseVersionKey)).InnerText = releaseVersion;
            rootNode.AppendChild(licenseXml.CreateElement(CompanyNameKey)).InnerText = companyName;
            // Invariant culture here matches Convert.ToDateTime with InvariantCulture in the
            // readers, so the date reads back the same whatever the machine's culture.
            rootNode.AppendChild(licenseXml.CreateElement(ValidityDateKey)).InnerText = validityDate.ToString(CultureInfo.InvariantCulture);

            //sign and write the license
            XmlAdvancedDataStore licenseStore = new XmlAdvancedDataStore(licenseName) { RsaPrivateKey = rsaPrivateKey };
            // The XML is built in a plain XmlDocument and copied as text into the store's own
            // document before saving.
            licenseStore.XmlDocument.LoadXml(licenseXml.OuterXml);
            licenseStore.SaveToFile(Path.Combine(folderPath, licenseName + LicenseFileExtension));
        }

        #endregion

        #region Test license

        /// <summary>
        /// This method is used to test the Sdk license of the active user.
        /// </summary>
        [Obsolete("This method will be removed on future release, please use the following method 'TestCheckSdkLicenses'.")]
        public static bool TestCheckSdkLicense()
        {
            // Checks only the fixed file in the SDK folder, ignoring SdkLicenseFileStream and any
            // other license files there.
            return TestCheckSdkLicense(SdkLicenseFilePath);
        }

        /// <summary>
        /// This method is used to test the Sdk license of the given file.
        /// </summary>
        /// <param name="filename">Sdk license file name.</param>
        public static bool TestCheckSdkLicense(string filename)
        {
            var rsaPublicKey = new RSACryptoServiceProvider();
            rsaPublicKey.FromXmlString(Resources.RsaConceptPublicKey);
            // No root element check is made here, and state updating is off, yet IsLicenseValid is
            // still overwritten with the result.
            IsLicenseValid = CheckLicenseDocument(GetLicenseXmlDocument(filename, rsaPublicKey), false);
            return IsLicenseValid;
        }

        /// <summary>
        /// This method is used to test the Sdk licenses of the active user.
        /// </summary>
        public static bool TestCheckSdkLicenses()
        {
            var rsaPublicKey = new RSACryptoServiceProvider();
            rsaPublicKey.FromXmlString(Resources.RsaConceptPublicKey);
            // True if any SDK document passes; an empty set still calls WarnInvalidLicense and
            // sets LicenseError, because CheckLicenseDocuments warns regardless of the update
            // flag.
            IsLicenseValid = CheckLicenseDocuments(GetSdkLicensesXmlDocument(rsaPublicKey), false);
            return IsLicenseValid;
        }

        /// <summary>
        /// Returns the list of sdk licenses.
        /// </summary>
        /// <param name="rsaPublicKey">The RSA public key.</param>
        /// <returns>IEnumerable{XmlDocument}.</returns>
        private static IEnumerable<XmlDocument> GetSdkLicensesXmlDocument(RSACryptoServiceProvider rsaPublicKey)
        {
            // Lazy iterator: nothing is read until it is enumerated, and each enumeration reads
            // the stream and rescans the folder again. A null result for an unreadable stream is
            // still yielded and later counts as invalid.
            if (SdkLicenseFileStream != null)
            {
                yield return GetLicenseXmlDocument(SdkLicenseFileStream, rsaPublicKey);
            }
            // Files that are missing, fail to load or whose root element is not the SDK name are
            // dropped.
            foreach(var xmlDocument in Directory.GetFiles(SdkLicenseFolderPath, string.Format("*{0}", LicenseFileExtension))
                .Select(filename => GetLicenseXmlDocument(filename, rsaPublicKey))
                .Where(x => x != null && x.DocumentElement != null && x.DocumentElement.Name == SdkLicenseName))
            {
                yield return xmlDocument;
            }
        }
        #endregion

        #region Runtime License

        /// <summary>
        /// Gets or sets the RuntimeLicenseFileStream.
        /// If the value is null, the default file will be prespected.
        /// </summary>
        public static Stream RuntimeLicenseFileStream { get; set; }

        /// <summary>
        /// Tests the check runtime license.
        /// </summary>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise.</returns>
        public static bool TestCheckRuntimeLicense()
        {
            var rsaPublicKey = new RSACryptoServiceProvider();
            rsaPublicKey.FromXmlString(Resources.RsaConceptPublicKey);
            // Unlike the start-up path, a failure here neither warns nor updates the license
            // fields.
            IsLicenseValid = CheckLicenseDocument(GetRuntimeLicenseXmlDocument(rsaPublicKey), false);
            return IsLicenseValid;
        }

        /// <summary>
        /// Gets the runtime license XML document.
        /// </summary>
        /// <param name="rsaPublicKey">The RSA public key.</param>
        /// <returns>XmlDocument.</returns>
        private static XmlDocument GetRuntimeLicenseXmlDocument(RSACryptoServiceProvider rsaPublicKey)
        {
            XmlDocument xmlDoc;
            // When a stream is set it replaces the default file entirely.
            if (RuntimeLicenseFileStream == null)
            {
                xmlDoc = GetLicenseXmlDocument(RunTimeLicenseFileName, rsaPublicKey);              
            }
            else
            {
                xmlDoc = GetLicenseXmlDocument(RuntimeLicenseFileStream, rsaPublicKey);
            }
            // A document with any other root, such as an SDK license, gives null and so counts as
            // invalid.
            if (xmlDoc != null && xmlDoc.DocumentElement != null && xmlDoc.DocumentElement.Name == RunTimeLicenseName)
            {
                return xmlDoc;
            }
            return null;
        }
        #endregion

        #region License Utils

        /// <summary>
        /// Reads one file with the public key; when it cannot be read, the returned LicenseInfos
        /// keeps its default field values.
        /// </summary>
        public static LicenseInfos GetLicenseInfos(string filename)
        {
            var rsaPublicKey = new RSACryptoServiceProvider();
            rsaPublicKey.FromXmlString(Resources.RsaConceptPublicKey);
            var xmlDoc = GetLicenseXmlDocument(filename, rsaPublicKey);

            var licenseInfos = new LicenseInfos();

            if (xmlDoc != null)
            {
                // For a loaded document missing one of the four elements, the node list indexer
                // gives null and this line throws NullReferenceException.
                licenseInfos.ProductName = xmlDoc.GetElementsByTagName(ProductNameKey)[0].InnerText;
                licenseInfos.CompanyName = xmlDoc.GetElementsByTagName(CompanyNameKey)[0].InnerText;
                licenseInfos.ReleaseVersion = xmlDoc.GetElementsByTagName(ReleaseVersionKey)[0].InnerText;
                licenseInfos.ValidityDate = Convert.ToDateTime(xmlDoc.GetElementsByTagName(ValidityDateKey)[0].InnerText,
                    CultureInfo.InvariantCulture);

                // Only the date decides IsValid here; product name and version are not compared
                // the way CheckLicenseDocument compares them.
                licenseInfos.IsValid = licenseInfos.ValidityDate > DateTime.Now;
            }

            return licenseInfos;
        }

        /// <summary>
        /// A null document is invalid. With updateConceptState true, an accepted license publishes
        /// its fields and clears LicenseError, while a rejected one calls WarnInvalidLicense.
        /// </summary>
        private static bool CheckLicenseDocument(XmlDocument licenseXmlDoc, bool updateConceptState = true)
        {
            bool isValidLicense = false;

            string productName = string.Empty;
            string companyName = string.Empty;
            string releaseVersion = string.Empty;
            DateTime validityDate = DateTime.MinValue;

            if (licenseXmlDoc != null)
            {
                productName = licenseXmlDoc.GetElementsByTagName(ProductNameKey)[0].InnerText;
                companyName = licenseXmlDoc.GetElementsByTagName(CompanyNameKey)[0].InnerText;

                releaseVersion = licenseXmlDoc.GetElementsByTagName(ReleaseVersionKey)[0].InnerText;
                validityDate = Convert.ToDateTime(licenseXmlDoc.GetElementsByTagName(ValidityDateKey)[0].InnerText,
                    CultureInfo.InvariantCulture);

                isValidLicense = (productName == ProductNameToCheck &&
                ReleaseVersionToCheck.StartsWith(releaseVersion) && validityDate > DateTime.Now);
            }
            if (updateConceptState)
            {
                if (isValidLicense)
                {
                    ProductName = productName;
                    ReleaseVersion = releaseVersion;
                    CompanyName = companyName;
                    ValidityDate = validityDate;

                    LicenseError = String.Empty;

                    ConceptUtilsUtils.WriteDiagnostic(
                        Intl.Format("Concept.Utils.ConceptLicenseUtils.SystemValidated",
                            "[{0}] validated to {1}", ProductNameToCheck, CompanyName));
                }
                else
                {
                    WarnInvalidLicense();
                }
            }
            return isValidLicense;
        }

        /// <summary>
        /// An empty set warns even with updateConceptState false. Every document is checked without
        /// stopping at the first valid one, so with updating on each document in turn overwrites
        /// the license fields or LicenseError; the result is true if any passes.
        /// </summary>
        private static bool CheckLicenseDocuments(IEnumerable<XmlDocument> licenseXmlDoc, bool updateConceptState = true)
        {
            // Materialises the lazy sequence once so the count test and the loop do not enumerate
            // it twice.
            var xmlDocuments = licenseXmlDoc as XmlDocument[] ?? licenseXmlDoc.ToArray();
            if (xmlDocuments.Length == 0)
            {
                WarnInvalidLicense();
            }
            bool isValidLicense = false;

            foreach (var xmlDocument in xmlDocuments)
            {
                isValidLicense |= CheckLicenseDocument(xmlDocument, updateConceptState);
            }
            return isValidLicense;
        }

        private static bool CheckLicenses()
        {
            // A new public key is loaded on each call, including every timer recheck.
            var xmlPublicKey = new RSACryptoServiceProvider();
            xmlPublicKey.FromXmlString(Resources.RsaConceptPublicKey);
            // Debug mode accepts any valid SDK license; otherwise only the runtime license counts.
            return ConceptUtilsUtils.IsApplicationInDebugMode
                       ? CheckLicenseDocuments(GetSdkLicensesXmlDocument(xmlPublicKey))
                       : CheckLicenseDocument(GetRuntimeLicenseXmlDocument(xmlPublicKey));
        }

        /// <summary>
        /// Returns null unless the stream is non-null and the store loaded it with no deserializing
        /// messages; the store's text is then reparsed into a separate XmlDocument.
        /// </summary>
        private static XmlDocument GetLicenseXmlDocument(Stream fileStream, RSACryptoServiceProvider rsaPublicKey)
        {
            XmlDocument xmlDoc = null;

            XmlAdvancedDataStore licenseStore = new XmlAdvancedDataStore() { RsaPublicKey = rsaPublicKey };
            licenseStore.LoadFromStream(fileStream);

            if (fileStream != null && licenseStore.DeserializingMessages.Count == 0)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(licenseStore.Xml);
            }

            return xmlDoc;
        }

        private static XmlDocument GetLicenseXmlDocument(String filePath, RSACryptoServiceProvider rsaPublicKey)
        {
            XmlDocument xmlDoc = null;

            XmlAdvancedDataStore licenseStore = new XmlAdvancedDataStore() { RsaPublicKey = rsaPublicKey };
            // A missing file gives null without loading anything into the store.
            if (File.Exists(filePath))
            {
                licenseStore.LoadFromFile(filePath);

                if (licenseStore.DeserializingMessages.Count == 0)
                {
                    xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(licenseStore.Xml);
                }
            }

            return xmlDoc;
        }
        #endregion

        #region Event

        private static void ThrowLicenseCheckFailed()
        {
            if (LicenseCheckFailed != null)
            {
                LicenseCheckFailed(null, EventArgs.Empty);
            }
        }

        #endregion

        #region Timer

        private static bool _lastNotificationDone;
        private static System.Timers.Timer _checkLicenseTimer;
        private static DateTime _applicationStartupDate;

        /// <summary>
        /// The first failed recheck, 55 minutes after start-up, shortens the interval to 5 minutes
        /// and notifies; the next failed recheck, about 60 minutes after start-up, ends the process
        /// through Environment.Exit. A passing recheck only updates IsLicenseValid.
        /// </summary>
        private static void CheckLicenseTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            IsLicenseValid = CheckLicenses();
            if (IsLicenseValid == false)
            {
                if (!_lastNotificationDone)
                {
                    _lastNotificationDone = true;

                    _checkLicenseTimer.Interval = 5 * 60 * 1000; //5 minutes

                    _checkLicenseTimer.Start();

                    ThrowLicenseCheckFailed();
                }
                else
                {
                    Environment.Exit(TestTimeLastNotificationWithoutRunTimeLicense);
                }
            }
        }
        #endregion

        #region Warnings

        /// <summary>
        /// Writes four diagnostic lines and joins the last three into LicenseError.
        /// </summary>
        private static void WarnInvalidLicense()
        {
            string warningTitle = Intl.Format("Concept.Utils.ConceptLicenseUtils.SystemWarning",
                "{0} license information", ProductNameToCheck);

            string demoModeActived = Intl.Format("Concept.Utils.ConceptLicenseUtils.DemoModeActivated",
                "You are running {0} in Demo mode. Try and Enjoy!", ProductNameToCheck);

            // TestTimeLeft.Minutes is only the minutes component; right after start-up about 59
            // min 59 s remain, giving 59 + 1 = 60.
            string licenseProcedure1 = Intl.Format("Concept.Utils.ConceptLicenseUtils.LicenseProcedure1",
                "In {0} minutes from now, the application will quit itself.", TestTimeLeft.Minutes + 1);

            string licenseProcedure2 = Intl.Text("Concept.Utils.ConceptLicenseUtils.LicenseProcedure2",
                "To run the application indefinitly, please purchase a license on www.evnelin.ch");

            ConceptUtilsUtils.WriteDiagnostic(warningTitle);
            ConceptUtilsUtils.WriteDiagnostic(demoModeActived);
            ConceptUtilsUtils.WriteDiagnostic(licenseProcedure1);
            ConceptUtilsUtils.WriteDiagnostic(licenseProcedure2);

            LicenseError = demoModeActived + "\n" + licenseProcedure1 + "\n" + licenseProcedure2;
        }

        #endregion
    }
}
