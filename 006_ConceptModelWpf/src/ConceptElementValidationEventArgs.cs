namespace Concept.Model.Wpf
{
  /// <summary>
  /// Carries the element and subject to one worker run. Both stay fixed until that run ends.
  /// </summary>
  public class ConceptElementValidationEventArgs
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the ConceptElementValidationEventArgs class.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="subject"></param>
    public ConceptElementValidationEventArgs(ConceptElement element, string subject)
    {
      Element = element;
      Subject = subject;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets ConceptElement
    /// </summary>
    public ConceptElement Element { get; }

    /// <summary>
    /// Gets subject
    /// </summary>
    public string Subject { get; }

    #endregion
  }
}
