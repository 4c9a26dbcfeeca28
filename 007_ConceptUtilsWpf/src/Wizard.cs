namespace Concept.Utils.Wpf
{
    /// <summary>
    /// The wizard an <see cref="IWizardProvider"/> gives; nothing in the library runs one.
    /// </summary>
    public class Wizard
    {
    }
}
