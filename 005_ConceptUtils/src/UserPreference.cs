using System;
using System.IO;

namespace Concept.Utils
{
    // The intent of this class is to provide a centralized place for accessing user preferences. This class is a
    // singleton,so everyone will share the same instance. One of the reasons that preferences are being stored here is
    // so that there is an in-memory representation of the preferences that can be accessed in a thread-safe manner.
    // Access to the preferences file itself is not guaranteed to be thread safe, so direct access to the underlying
    // files is not an option.
    static public class UserPreference
    {
        /// <summary>
        /// FilePath uses this to replace ApplicationName's extension: "App.exe" becomes "App.puo".
        /// </summary>
        public const String UserPreferenceFileExtension = ".puo";

        #region Private Fields

        /// <summary>
        /// Guards both loading and saving. Monitor locks are reentrant, so UserOptions can call
        /// Reload while it already holds this lock.
        /// </summary>
        private static readonly Object _locker = new Object();

        #endregion

        /// <summary>
        /// The location at which the current user's preferences are stored.
        /// </summary>
        public static String FilePath
        {
            // Recomputed from ConceptUtilsUtils on every read.
            get
            {
                return System.IO.Path.Combine(ConceptUtilsUtils.ApplicationDataPath,
                    System.IO.Path.ChangeExtension(ConceptUtilsUtils.ApplicationName, UserPreferenceFileExtension));
            }
        }

        #region Public Properties

        /// <summary>
        /// Get the preference node for this user. Note that getting the UserOptions property will cause the
        /// configuration file to be loaded if it has not already been loaded.
        /// </summary>
        public static IDataStoreNode UserOptions
        {
            get
            {
                if (_userOptions == null)
                {
                    lock (_locker)
                    {
                        // Checked again inside the lock so that concurrent first readers load only
                        // once.
                        if (_userOptions == null)
                            Reload();
                    }
                }

                return _userOptions;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reload user options from file.
        /// </summary>
        public static void Reload()
        {
            // Replaces the node; changes made afterwards through a previously obtained instance
            // are no longer saved.
            lock (_locker)
                LoadFromFile();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The caller must hold _locker.
        /// </summary>
        private static void LoadFromFile()
        {
            if (_userOptions != null)
            {
                // Detaches the old instance so its later changes no longer trigger a save.
                _userOptions.Change.Event -= UserOptions_Change;
                _userOptions.Changed = false;
            }

            _userOptions = new XmlConfigFile(FilePath);
            _userOptions.Change.Event += UserOptions_Change;
        }

        private static void UserOptions_Change(object sender, EventArgs e)
        {
            // The document is locked before _locker, and every change rewrites the whole file. Any
            // other code taking both locks must take them in this same order.
            lock (_userOptions.XmlDocument)
            {
                lock (_locker)
                {
                    // Runs before SaveToFile so the file's directory is in place on the first
                    // save.
                    ConceptUtilsUtils.CreateDirectory(Path.GetDirectoryName(FilePath), false, null);
                    _userOptions.SaveToFile(FilePath);
                }
            }
        }

        private static XmlConfigFile _userOptions;

        #endregion
    }
}
