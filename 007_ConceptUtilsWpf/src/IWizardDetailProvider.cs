/*
 * Exposes a read-only Subtitle, given as IntlText rather than a plain string.
 */
namespace Concept.Utils.Wpf
{
	public interface IWizardDetailProvider
	{
		IntlText Subtitle { get; }
	}
}
