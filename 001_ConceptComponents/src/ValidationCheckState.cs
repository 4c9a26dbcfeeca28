/*
 * Result of one validation check: whether it passed, the failure reason, and an optional warning.
 */
namespace Concept.Components
{
    public class ValidationCheckState
    {
        public bool IsValid { get; set; }
        public string FailureMessage { get; set; }
        public string Warning { get; set; }
    }
}
