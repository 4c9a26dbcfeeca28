using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Timers;
using System.Xml;
using Concept.Utils.Properties;

namespace Concept.Utils
{
    /// <summary>
    /// Give helpers to test license validity of a product
    /// </summary>
    public static class ConceptLicenseUtils
    {
        /// <summary>
        /// Extension of the license files
        /// </summary>
        public const string LicenseFileExtension = ".clic";

        /// <summary>
        /// File dialog filter of the license files
        /// </summary>
        public const string LicenseFileFilter = "Concept Hmi License File (*.clic)|*.clic";

        /// <summary>
        /// File name of the SDK license
        /// </summary>
        [Obsolete("This constant will be removed on future release, please use the folder specified by 'SdkLicenseFolderPath'.")]
        public const string SdkLicenseFileName = "ConceptHmi.Sdk.clic";

        /// <summary>
        /// Product name suffix of the SDK license
        /// </summary>
        public const string SdkExtensionToCheck = "SDK";

        /// <summary>
        /// File name of the RunTime license
        /// </summary>
        public const string RunTimeLicenseFileName = "ConceptHmi.RunTime.clic";

        /// <summary>
        /// Product name suffix of the RunTime license
        /// </summary>
        public const string RunTimeExtensionToCheck = "RunTime";

        private static string _productNameToCheck;
        private static string _releaseVersionToCheck;

        private const string ProductNameKey = "ProductName";
        private const string ReleaseVersionKey = "ReleaseVersion";
        private const string CompanyNameKey = "CompanyName";
        private const string ValidityDateKey = "ValidityDate";
        private const string RunTimeLicenseName = "ConceptHmi.RunTime";
        private const string SdkLicenseName = "ConceptHmi.Sdk";
        private const string FolderName = "Evnelin";

        /// <summary>
        /// Number of minutes before the application quits when no valid license is found
        /// </summary>
        private const int TestTimeExitAppWithoutRunTimeLicense = 60;

        /// <summary>
        /// Number of minutes between the last notification and the exit of the application
        /// </summary>
        private const int TestTimeLastNotificationWithoutRunTimeLicense = 5;

        private static bool _isLicenseValid;
        private static string _sdkLicenseDataPath;
        private static string _sdkLicenseFolderPath;
        private static bool _lastNotificationDone;
        private static Timer _checkLicenseTimer;
        private static DateTime _applicationStartupDate;

        // License product name can have extra values such as 'ProductName' + ' Development' or 'ProductName' + ' RunTime'

        /// <summary>
        /// The current framework product name suffix for SDK
        /// </summary>
        public static string SdkProductNameToCheck
        {
            get { return ProductNameToCheck + " SDK"; }
        }

        /// <summary>
        /// The current framework product name suffix for RunTime
        /// </summary>
        public static string RunTimeProductNameToCheck
        {
            get { return ProductNameToCheck + " RunTime"; }
        }

        /// <summary>
        /// The current framework product name
        /// </summary>
        public static string ProductNameToCheck
        {
            get
            {
                // The value is read from the assembly product attribute once and then cached; it
                // is only read again while the cached value is null or empty.
                if (string.IsNullOrEmpty(_productNameToCheck))
                    _productNameToCheck = AssemblyInfoReader.GetCustomAssemblyAttribute<AssemblyProductAttribute>(assembly => assembly.Product, typeof(ConceptLicenseUtils));

                return _productNameToCheck;
            }
        }

        /// <summary>
        /// The current framework release version
        /// </summary>
        public static string ReleaseVersionToCheck
        {
            get
            {
                if (string.IsNullOrEmpty(_releaseVersionToCheck))
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    // The value is built from the executing assembly's version and cached. A
                    // license's ReleaseVersion is compared against this string as a prefix.
                    _releaseVersionToCheck = string.Format("{0}.{1}.{2}.{3}",
                                                            assembly.GetName().Version.Major,
                                                            assembly.GetName().Version.Minor,
                                                            assembly.GetName().Version.Revision,
                                                            assembly.GetName().Version.Build);
                }

                return _releaseVersionToCheck;
            }
        }

        /// <summary>
        /// Flag that tells if the application is currently licensed & valid
        /// </summary>
        public static bool IsLicenseValid
        {
            get
            {
                // Every read of the flag runs the one-time startup check first. The demo timer can
                // therefore start on the first read of this property.
                CheckApplicationStartUp();
                return _isLicenseValid;
            }

            set
            {
                _isLicenseValid = value;
            }
        }

        /// <summary>
        /// The last license error message
        /// </summary>
        public static string LicenseError { get; private set; }

        /// <summary>
        /// The license product name
        /// </summary>
        public static string ProductName { get; private set; }

        /// <summary>
        /// The license release version
        /// </summary>
        public static string ReleaseVersion { get; private set; }

        /// <summary>
        /// The license company name
        /// </summary>
        public static string CompanyName { get; private set; }

        /// <summary>
        /// The license validity date
        /// </summary>
        public static DateTime ValidityDate { get; private set; }

        /// <summary>
        /// Checks the license once at application start up and starts the demo timer if the license is invalid
        /// </summary>
        public static void CheckApplicationStartUp()
        {
            // The flag is set before anything else so that reading IsLicenseValid during the
            // check, or calling this again, never repeats the check or starts a second timer.
            if (!ApplicationStartUpCheckDone)
            {
                ApplicationStartUpCheckDone = true;
                _applicationStartupDate = DateTime.Now;
                IsLicenseValid = CheckLicenses();

                if (!IsLicenseValid)
                {
                    // The first timer tick comes (60 - 5) * 60000 = 3,300,000 ms, i.e. 55 minutes
                    // after startup. That leaves the last 5 minutes for the final notification.
                    _checkLicenseTimer = new Timer((TestTimeExitAppWithoutRunTimeLicense - TestTimeLastNotificationWithoutRunTimeLicense) * 60000);
                    _checkLicenseTimer.Elapsed += CheckLicenseTimer_Elapsed;
                    _checkLicenseTimer.Start();
                    // Subscribers are told right away at startup, not only when the timer fires.
                    ThrowLicenseCheckFailed();
                }
            }
        }

        /// <summary>
        /// Flag indicating if the CheckApplicationStartUp() method was called once
        /// </summary>
        public static bool ApplicationStartUpCheckDone { get; private set; }

        /// <summary>
        /// Property indicating the remaining time until the app should exit if nothing is done
        /// </summary>
        public static TimeSpan TestTimeLeft
        {
            // The time left is counted from the startup check time. For example, 20 minutes after
            // startup this gives 40 minutes. Before the startup check has run, the start time is
            // still DateTime.MinValue.
            get { return TimeSpan.FromMinutes(TestTimeExitAppWithoutRunTimeLicense) - (DateTime.Now - _applicationStartupDate); }
        }

        /// <summary>
        /// Trigger when the lincense check have failed
        /// </summary>
        public static event EventHandler LicenseCheckFailed;

        /// <summary>
        /// The file path of the SDK license
        /// </summary>
        [Obsolete("This property will be removed on future release, please use the following property 'SdkLicenseFolderPath'.")]
        public static string SdkLicenseFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_sdkLicenseDataPath))
                {
                    _sdkLicenseDataPath = Path.Combine(SdkLicenseFolderPath, SdkLicenseFileName);
                }

                return _sdkLicenseDataPath;
            }
        }

        /// <summary>
        /// The folder path of the SDK licenses
        /// </summary>
        public static string SdkLicenseFolderPath
        {
            get
            {
                if (string.IsNullOrEmpty(_sdkLicenseFolderPath))
                {
                    _sdkLicenseFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                         FolderName,
                                                         "Concept Hmi");

                    // The folder is created the first time the path is asked for, so
                    // Directory.GetFiles on it does not fail on a fresh machine.
                    ConceptUtilsUtils.CreateDirectory(_sdkLicenseFolderPath, false, new MessageCollection());
                }

                return _sdkLicenseFolderPath;
            }
        }

        /// <summary>
        /// The SDK license file stream
        /// </summary>
        public static Stream SdkLicenseFileStream { get; set; }

        /// <summary>
        /// Create at specified location a Sdk license file
        /// </summary>
        /// <param name="rsaPrivateKey">RSA key</param>
        /// <param name="folderPath">Folder path</param>
        /// <param name="companyName">Company name</param>
        /// <param name="validityDate">Validity date</param>
        public static void CreateCurrentSdkLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string folderPath, string companyName, DateTime validityDate)
        {
            CreateSdkLicenseFile(rsaPrivateKey, folderPath, SdkProductNameToCheck, ReleaseVersionToCheck, companyName, validityDate);
        }

        /// <summary>
        /// Create at specified location a Sdk license file
        /// </summary>
        /// <param name="rsaPrivateKey">RSA key</param>
        /// <param name="folderPath">Folder path</param>
        /// <param name="productName">Product name</param>
        /// <param name="releaseVersion">Release version</param>
        /// <param name="companyName">Company name</param>
        /// <param name="validityDate">Validity date</param>
        public static void CreateSdkLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string folderPath, string productName, string releaseVersion, string companyName, DateTime validityDate)
        {
            CreateLicenseFile(rsaPrivateKey, SdkLicenseName, folderPath, productName, releaseVersion, companyName, validityDate);
        }

        /// <summary>
        /// Create at specified location a runtime license file
        /// </summary>
        /// <param name="rsaPrivateKey">RSA key</param>
        /// <param name="folderPath">Folder path</param>
        /// <param name="companyName">Company name</param>
        /// <param name="validityDate">Validity date</param>
        public static void CreateCurrentRuntimeLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string folderPath, string companyName, DateTime validityDate)
        {
            CreateRuntimeLicenseFile(rsaPrivateKey, folderPath, RunTimeProductNameToCheck, ReleaseVersionToCheck, companyName, validityDate);
        }

        /// <summary>
        /// Create at specified location a runtime license file
        /// </summary>
        /// <param name="rsaPrivateKey">RSA key</param>
        /// <param name="folderPath">Folder path</param>
        /// <param name="productName">Product name</param>
        /// <param name="releaseVersion">Release version</param>
        /// <param name="companyName">Company name</param>
        /// <param name="validityDate">Validity date</param>
        public static void CreateRuntimeLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string folderPath, string productName, string releaseVersion, string companyName, DateTime validityDate)
        {
            CreateLicenseFile(rsaPrivateKey, RunTimeLicenseName, folderPath, productName, releaseVersion, companyName, validityDate);
        }

        /// <summary>
        /// Create at specified location a license file
        /// </summary>
        /// <param name="rsaPrivateKey">RSA key</param>
        /// <param name="licenseName">License name</param>
        /// <param name="folderPath">Folder path</param>
        /// <param name="productName">Product name</param>
        /// <param name="releaseVersion">Release version</param>
        /// <param name="companyName">Company name</param>
        /// <param name="validityDate">Validity date</param>
        private static void CreateLicenseFile(RSACryptoServiceProvider rsaPrivateKey, string licenseName, string folderPath, string productName, string releaseVersion, string companyName, DateTime validityDate)
        {
            XmlDocument licenseDocQueried = new XmlDocument();

            //Create the mother node
            XmlNode rootNode = licenseDocQueried.AppendChild(licenseDocQueried.CreateElement(licenseName));

            //Create child nodes
            rootNode.AppendChild(licenseDocQueried.CreateElement(ProductNameKey)).InnerText = productName;
            rootNode.AppendChild(licenseDocQueried.CreateElement(ReleaseVersionKey)).InnerText = releaseVersion;
            rootNode.AppendChild(licenseDocQueried.CreateElement(CompanyNameKey)).InnerText = companyName;
            // The date is written with the invariant culture so that the invariant-culture parse
            // when reading gives the same date on any machine locale.
            rootNode.AppendChild(licenseDocQueried.CreateElement(ValidityDateKey)).InnerText = validityDate.ToString(CultureInfo.InvariantCulture);

            //Save
            XmlAdvancedDataStore licenseStore = new XmlAdvancedDataStore(licenseName) { RsaPrivateKey = rsaPrivateKey };
            // The document is copied into the store, which is given the private key, so the file
            // is written through that store.
            licenseStore.XmlDocument.LoadXml(licenseDocQueried.OuterXml);
            licenseStore.SaveToFile(Path.Combine(folderPath, licenseName + LicenseFileExtension));
        }

        /// <summary>
        /// Test the SDK license file that actually exists, update the ConceptUtils.State, and return true if the license is valid
        /// </summary>
        [Obsolete("This method will be removed on future release, please use the following method 'TestCheckSdkLicenses'.")]
        public static bool TestCheckSdkLicense()
        {
            return TestCheckSdkLicense(SdkLicenseFilePath);
        }

        /// <summary>
        /// Test the SDK license file that actually exists, update the ConceptUtils.State, and return true if the license is valid
        /// </summary>
        public static bool TestCheckSdkLicense(string filename)
        {
            RSACryptoServiceProvider rsaPublicKey = new RSACryptoServiceProvider();
            rsaPublicKey.FromXmlString(Resources.RsaConceptPublicKey);
            IsLicenseValid = CheckLicenseDocument(GetLicenseXmlDocument(filename, rsaPublicKey), false);
            return IsLicenseValid;
        }

        /// <summary>
        /// Test the SDK license file(s) that actually exists, update the ConceptUtils.State, and return true if the license is valid.
        /// The first found and valid license is true.
        /// </summary>
        public static bool TestCheckSdkLicenses()
        {
            RSACryptoServiceProvider rsaPublicKey = new RSACryptoServiceProvider();
            rsaPublicKey.FromXmlString(Resources.RsaConceptPublicKey);

            IsLicenseValid = CheckLicenseDocuments(GetSdkLicensesXmlDocument(rsaPublicKey), false);
            return IsLicenseValid;
        }

        /// <summary>
        /// SDK licenses xml document
        /// </summary>
        /// <param name="rsaPublicKey">rsaPublicKey key</param>
        /// <returns>Xml documents list</returns>
        private static IEnumerable<XmlDocument> GetSdkLicensesXmlDocument(RSACryptoServiceProvider rsaPublicKey)
        {
            // An injected stream is read before the license folder is scanned. It is yielded even
            // when it gives null, and null documents count as invalid later on.
            if (SdkLicenseFileStream != null)
                yield return GetLicenseXmlDocument(SdkLicenseFileStream, rsaPublicKey);

            // Only files with the .clic extension whose root element is the SDK license name are
            // kept. Files that fail to load or carry another root, such as runtime licenses, are
            // dropped.
            foreach (XmlDocument xmlDocument in Directory.GetFiles(SdkLicenseFolderPath, string.Format("*{0}", LicenseFileExtension))
                                                         .Select(filename => GetLicenseXmlDocument(filename, rsaPublicKey))
                                                         .Where(x => x != null && x.DocumentElement != null && x.DocumentElement.Name == SdkLicenseName))
                yield return xmlDocument;
        }

        /// <summary>
        /// Runtime license file stream
        /// </summary>
        public static Stream RuntimeLicenseFileStream { get; set; }

        /// <summary>
        /// Test the RunTime license file that actually exists, update the ConceptUtils.State, and return true if the license is valid
        /// </summary>
        public static bool TestCheckRuntimeLicense()
        {
            RSACryptoServiceProvider rsaPublicKey = new RSACryptoServiceProvider();
            rsaPublicKey.FromXmlString(Resources.RsaConceptPublicKey);
            IsLicenseValid = CheckLicenseDocument(GetRuntimeLicenseXmlDocument(rsaPublicKey), false);

            return IsLicenseValid;
        }

        /// <summary>
        /// RunTime license xml document
        /// </summary>
        /// <param name="rsaPublicKey">rsaPublicKey key</param>
        /// <returns>Xml documents list</returns>
        private static XmlDocument GetRuntimeLicenseXmlDocument(RSACryptoServiceProvider rsaPublicKey)
        {
            XmlDocument xmlDocument;
            
            if (RuntimeLicenseFileStream != null)
                xmlDocument = GetLicenseXmlDocument(RuntimeLicenseFileStream, rsaPublicKey);
            else
                xmlDocument = GetLicenseXmlDocument(RunTimeLicenseFileName, rsaPublicKey);

            // The root name must be the runtime license name, so an SDK license file passed as the
            // runtime license is rejected.
            return xmlDocument != null && xmlDocument.DocumentElement != null && xmlDocument.DocumentElement.Name == RunTimeLicenseName ? xmlDocument : null;
        }

        /// <summary>
        /// Return the infos contained in the specified license file
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <returns>Infos contained in the license file</returns>
        public static LicenseInfos GetLicenseInfos(string filename)
        {
            RSACryptoServiceProvider rsaPublicKey = new RSACryptoServiceProvider();
            rsaPublicKey.FromXmlString(Resources.RsaConceptPublicKey);
            XmlDocument licenseXmlDoc = GetLicenseXmlDocument(filename, rsaPublicKey);

            LicenseInfos infos;
            infos = new LicenseInfos();

            // A missing or unreadable file returns default infos with IsValid false and null
            // strings.
            if (licenseXmlDoc != null)
            {
                infos.ProductName = licenseXmlDoc.GetElementsByTagName(ProductNameKey)[0].InnerText;
                infos.CompanyName = licenseXmlDoc.GetElementsByTagName(CompanyNameKey)[0].InnerText;
                infos.ReleaseVersion = licenseXmlDoc.GetElementsByTagName(ReleaseVersionKey)[0].InnerText;
                infos.ValidityDate = Convert.ToDateTime(licenseXmlDoc.GetElementsByTagName(ValidityDateKey)[0].InnerText, CultureInfo.InvariantCulture);
                // IsValid here only checks the date. Product name and release version are not
                // compared, unlike in CheckLicenseDocument.
                infos.IsValid = infos.ValidityDate > DateTime.Now;
            }

            return infos;
        }

        /// <summary>
        /// Check that a license document is valid
        /// </summary>
        /// <param name="licenseXmlDoc">License xml document</param>
        /// <returns>true is license is valid</returns>
        private static bool CheckLicenseDocument(XmlDocument licenseXmlDoc, bool updateConceptState = true)
        {
            bool isLicenseValid = false;

            //Declare private helpers
            string productName = string.Empty;
            string companyName = string.Empty;
            string releaseVersion = string.Empty;
            DateTime validityDate = DateTime.MinValue;

            if (licenseXmlDoc != null)
            {
                // Each element is expected to exist. A signed document that lacks one of them
                // throws instead of returning false.
                productName = licenseXmlDoc.GetElementsByTagName(ProductNameKey)[0].InnerText;
                companyName = licenseXmlDoc.GetElementsByTagName(CompanyNameKey)[0].InnerText;
                releaseVersion = licenseXmlDoc.GetElementsByTagName(ReleaseVersionKey)[0].InnerText;
                validityDate = Convert.ToDateTime(licenseXmlDoc.GetElementsByTagName(ValidityDateKey)[0].InnerText, CultureInfo.InvariantCulture);

                isLicenseValid = (productName == ProductNameToCheck) && ReleaseVersionToCheck.StartsWith(releaseVersion) && (validityDate > DateTime.Now);
            }

            // With updateConceptState false, the license properties, LicenseError and the
            // diagnostics are left untouched. Only IsLicenseValid is set, by the caller.
            if (updateConceptState)
            {
                if (isLicenseValid)
                {
                    ProductName = productName;
                    ReleaseVersion = releaseVersion;
                    CompanyName = companyName;
                    ValidityDate = validityDate;
                    LicenseError = string.Empty;

                    ConceptUtilsUtils.WriteDiagnostic(Intl.Format("Concept.Utils.ConceptLicenseUtils.SystemValidated",
                                                                   "[{0}] validated to {1}",
                                                                   ProductNameToCheck, CompanyName));
                }
                else
                    WarnInvalidLicense();
            }

            return isLicenseValid;
        }

        /// <summary>
        /// Check that a Linq XmlDocuments enumerable is valid
        /// </summary>
        /// <param name="licenseXmlDoc">License xml document linq enumerable</param>
        /// <returns>true is license is valid</returns>
        private static bool CheckLicenseDocuments(IEnumerable<XmlDocument> licenseXmlDoc, bool updateConceptState = true)
        {
            // The sequence is turned into an array once, so the lazy folder scan and signature
            // checks run only once.
            XmlDocument[] licenses = licenseXmlDoc as XmlDocument[] ?? licenseXmlDoc.ToArray();

            // An empty set still produces the demo warning and sets LicenseError.
            if (licenses.Length == 0)
                WarnInvalidLicense();

            // The non-short-circuit | checks every document even after a valid one is found. When
            // state updates are on, the last valid document decides the license properties, and
            // each invalid one logs a warning.
            return licenses.Aggregate(false, (current, xmlDocument) => current | CheckLicenseDocument(xmlDocument, updateConceptState));
        }

        /// <summary>
        /// Check the license, update the ConceptUtils.State, and return true if the license is valid
        /// </summary>
        private static bool CheckLicenses()
        {
            RSACryptoServiceProvider rsaPublicKey = new RSACryptoServiceProvider();
            rsaPublicKey.FromXmlString(Resources.RsaConceptPublicKey);

            // In debug mode SDK licenses are required; otherwise only the runtime license is
            // checked.
            if (ConceptUtilsUtils.IsApplicationInDebugMode)
                return CheckLicenseDocuments(GetSdkLicensesXmlDocument(rsaPublicKey), true);

            return CheckLicenseDocument(GetRuntimeLicenseXmlDocument(rsaPublicKey), true);
        }

        /// <summary>
        /// Returns a license xmldocument file
        /// </summary>
        /// <param name="fileStream">file stream</param>
        /// <param name="rsaPublicKey">rsaPublicKey key</param>
        /// <returns>The xmldocument</returns>
        private static XmlDocument GetLicenseXmlDocument(Stream fileStream, RSACryptoServiceProvider rsaPublicKey)
        {
            // return null
            XmlDocument licenseXmlDoc = null;

            // Load xml
            XmlAdvancedDataStore licenseStore = new XmlAdvancedDataStore { RsaPublicKey = rsaPublicKey };
            // The store is loaded even when the stream is null; only the null check below keeps a
            // null stream from producing a document.
            licenseStore.LoadFromStream(fileStream);

            // Read
            if (fileStream != null && licenseStore.DeserializingMessages.Count == 0)
            {
                licenseXmlDoc = new XmlDocument();
                licenseXmlDoc.LoadXml(licenseStore.Xml);
            }

            return licenseXmlDoc;
        }

        /// <summary>
        /// Returns a license xmldocument file
        /// </summary>
        /// <param name="filePath">filePath key</param>
        /// <param name="rsaPublicKey">rsaPublicKey key</param>
        /// <returns>The xmldocument</returns>
        private static XmlDocument GetLicenseXmlDocument(string filePath, RSACryptoServiceProvider rsaPublicKey)
        {
            // return null
            XmlDocument licenseXmlDoc = null;

            // Load xml
            XmlAdvancedDataStore licenseStore = new XmlAdvancedDataStore();
            licenseStore.RsaPublicKey = rsaPublicKey;
            // A missing file gives null rather than an exception.
            if (File.Exists(filePath))
            {
                licenseStore.LoadFromFile(filePath);

                // Read
                if (licenseStore.DeserializingMessages.Count == 0)
                {
                    licenseXmlDoc = new XmlDocument();
                    licenseXmlDoc.LoadXml(licenseStore.Xml);
                }
            }
            return licenseXmlDoc;
        }

        /// <summary>
        /// Raised event only if there is something to call
        /// </summary>
        private static void ThrowLicenseCheckFailed()
        {
            // Subscribers are called with a null sender, since the class is static.
            if (LicenseCheckFailed != null)
                LicenseCheckFailed(null, new EventArgs());
        }

        /// <summary>
        /// Timer event that checks the license.
        /// 
        /// If the license is invalid, the timer is set to a low value, and wait for the app to quit itself to avoid hackin
        /// </summary>
        private static void CheckLicenseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A license installed while the app is running makes the check pass on the next tick,
            // and then nothing more happens.
            IsLicenseValid = CheckLicenses();

            if (!IsLicenseValid)
            {
                if (!_lastNotificationDone)
                {
                    _lastNotificationDone = true;

                    // System.Timers.Timer repeats by default, so after this the timer fires every
                    // 300,000 ms (5 minutes). The next failed tick exits the process.
                    _checkLicenseTimer.Interval = TestTimeLastNotificationWithoutRunTimeLicense * 60000;
                    _checkLicenseTimer.Start();
                    ThrowLicenseCheckFailed();
                }
                else
                    Environment.Exit(TestTimeLastNotificationWithoutRunTimeLicense);

            }
        }

        /// <summary>
        /// Log the 'Ivalid License' correspondent messages.
        /// </summary>
        private static void WarnInvalidLicense()
        {
            string warningMess = Intl.Format("Concept.Utils.ConceptLicenseUtils.SystemWarning", "{0} license information", ProductNameToCheck);
            string demoModeMess = Intl.Format("Concept.Utils.ConceptLicenseUtils.DemoModeActivated",
                                              "You are running {0} in Demo mode. Try and Enjoy!",
                                              ProductNameToCheck);

            // Only the Minutes part of the remaining time is used, plus one. For example, 39:30
            // left shows "40".
            string demoLimit1Mess = Intl.Format("Concept.Utils.ConceptLicenseUtils.LicenseProcedure1",
                                                "In {0} minutes from now, the application will quit itself.",
                                                TestTimeLeft.Minutes + 1);

            string demoLimit2Mess = Intl.Text("Concept.Utils.ConceptLicenseUtils.LicenseProcedure2",
                                              "To run the application indefinitly, please purchase a license on www.evnelin.example");

            ConceptUtilsUtils.WriteDiagnostic(warningMess);
            ConceptUtilsUtils.WriteDiagnostic(demoModeMess);
            ConceptUtilsUtils.WriteDiagnostic(demoLimit1Mess);
            ConceptUtilsUtils.WriteDiagnostic(demoLimit2Mess);

            // LicenseError keeps every message except the first warning line, joined by "\n".
            LicenseError = demoModeMess + "\n" + demoLimit1Mess + "\n" + demoLimit2Mess;
        }
    }


    /// <summary>
    /// Describe the license information
    /// </summary>
    public struct LicenseInfos
    {
        public string ProductName { get; set; }

        public string CompanyName { get; set; }

        public string ReleaseVersion { get; set; }

        public DateTime ValidityDate { get; set; }

        public bool IsValid { get; set; }
    }
}
