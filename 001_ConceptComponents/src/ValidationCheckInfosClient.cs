/*
 * License check that requires each client-data entry linked from this check to match, by both Name
 * and Value, some entry in LicenseCreationData.LocalInfosClientDatas. It stops at the first entry
 * with no match and names that entry in the failure message. With no linked entries, validation
 * succeeds with an empty message.
 */
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    [IntlConceptName("Concept.Components.ValidationCheckInfosClient.Name", "Validation Check Infos Client")]
    [ConceptSmallImage(typeof(ValidationCheckInfosClient), "Images/ValidationCheckInfosClient16x16.png")]
    [ConceptLargeImage(typeof(ValidationCheckInfosClient), "Images/ValidationCheckInfosClient32x32.png")]

    public class ValidationCheckInfosClient : ValidationCheck
    {
        [ConceptAutoCreate]
        public ConceptMultipleLink<InfosClientData> InfosClientDatasLinks { get; set; }
        /// <summary>
        /// Walks up the containers to find the enclosing SignedLicenseFile.
        /// </summary>
        public SignedLicenseFile ParentSignedLicenseFile { get { return ConceptModelUtils.FindContainerOfType<SignedLicenseFile>(this); } }
        public override ValidationCheckState Validate()
        {
            bool OkGood = true;
            string FailureMessage = string.Empty;
             foreach (InfosClientData CurrentDatasLicense in InfosClientDatasLinks.References)
             {
                 bool IsValid = false;

                 foreach (InfosClientData CurrentLocalDatas in LicenseCreationData.LocalInfosClientDatas)
                 {
                     // The |= accumulates a match over every local entry. The inner loop does not
                     // stop at the first match.
                     IsValid |= CurrentDatasLicense.Name == CurrentLocalDatas.Name && CurrentDatasLicense.Value == CurrentLocalDatas.Value;
                 }
                 if (IsValid == false)
                 {
                     OkGood = false;
                     FailureMessage = "The follow field doesn't match : " + CurrentDatasLicense.Name;
                     // Only the first unmatched field is reported. Later mismatches are not
                     // examined.
                     break;
                 }
             }
            return new ValidationCheckState() { IsValid = OkGood, FailureMessage = FailureMessage };
        }
    }
}
