namespace Concept.Utils
{
	public enum EditorNotification
	{
		BeforeDisplay,
		AfterDisplay,
		BeforeValidation,
		AfterValidation,
		BeforeCancel,
		AfterCancel,
		HelpDisabled,
		HelpOpen
	}
}
