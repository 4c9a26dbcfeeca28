namespace Concept.Utils.Wpf
{
    /// <summary>
    /// A page of a <see cref="Wizard"/>. A page that implements
    /// <see cref="IWizardComponentNext"/> names the page after it; one that implements
    /// <see cref="IWizardComponentWithNotifications"/> is told when it is shown and validated.
    /// </summary>
    public interface IWizardComponent
    {
    }
}
