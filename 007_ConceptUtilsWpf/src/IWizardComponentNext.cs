/*
 * Exposes a read-only Next property that returns another IWizardComponent.
 */
namespace Concept.Utils.Wpf
{
	public interface IWizardComponentNext
	{
		IWizardComponent Next { get; }
	}
}
