/*
 * Describes a license whose signature can be turned on or off and whose client creation data can
 * be pointed at a file. IsSigned is not stored on its own: it reads and writes the Disabled flag
 * in Signature.Options. Children hides the Signature node while that flag is set. Setting a new
 * CreationDataFilePath reloads the file before listeners are told of the change.
 */
using System.Collections.Generic;
using System.IO;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    public class License : SignedLicenseFileAsymmetric, IChildrenView
    {
        #region CreationDataFilePath

        public const string CreationDataFilePathPropertyName = "CreationDataFilePath";
        string _creationDataFilePath;
        [ConceptSerialized]
        public string CreationDataFilePath
        {
            get { return _creationDataFilePath; }
            set
            {
                // Assigning the same path again does nothing: no reload and no change
                // notification.
                if (_creationDataFilePath != value)
                {
                    _creationDataFilePath = value;
                    // A chaque fois que le fichier est modifié, on recharge les informations
                    LoadInfoClient();
                    DoPropertyChanged(CreationDataFilePathPropertyName);
                }
            }
        }

        void LoadInfoClient()
        {
            // Nothing is read when the path is empty or names a missing file.
            if (File.Exists(CreationDataFilePath))
            {
                var collector = new MessageCollection();
                LicenseCreationData.LoadFromFile(CreationDataFilePath, PluginClassManager.AllFactories, collector);
            }
        }
        #endregion


        #region Signature

        [ConceptAutoCreate]
        public Signature Signature
        {
            get;
            set;
        }

        #endregion

        #region IsSigned

        /// <summary>
        /// Indique si le fichier est signé ou pas. C'est ce qui est stocké dans la licence.
        /// </summary>
        public bool IsSigned
        {
            get
            {
                // Signed means the Disabled bit is clear; other bits of Options play no part here.
                return !Signature.Options.HasFlagSet(ConceptOptions.Disabled);
            }
            set
            {
                // Only the Disabled bit is cleared or set, so the other option flags keep their
                // values.
                if (value) Signature.Options &= (~ConceptOptions.Disabled);
                else Signature.Options |= ConceptOptions.Disabled;
            }
        }

        #endregion

        #region IChildrenView implementation

        public IEnumerable<ConceptElement> Children
        {
            get
            {
                yield return AllowedFeaturesLinks;
                yield return ValidationChecks;
                // The signature node is listed only while the license is signed.
                if (IsSigned)
                    yield return Signature;
            }
        }

        #endregion
    }
}
