/*
 * Extends IWizardComponent with three parameterless hooks: BeforeDisplay, BeforeValidation and
 * AfterValidation.
 */
using Concept.Utils;

namespace Concept.Utils.Wpf
{
	public interface IWizardComponentWithNotifications : IWizardComponent
	{
		void BeforeDisplay();
		void BeforeValidation();
		void AfterValidation();
	}
}
