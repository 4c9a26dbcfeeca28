/*
 * Has one method, GetWizard, which returns a Wizard instance to callers.
 */
namespace Concept.Utils.Wpf
{
	public interface IWizardProvider
	{
		Wizard GetWizard();
	}
}
