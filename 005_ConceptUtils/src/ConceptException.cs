/*
 * An exception that can carry an integer ID besides the usual message and inner exception, and can
 * build a longer, user-facing text from its message.
 */
using System;
using System.Runtime.Serialization;

namespace Concept.Utils
{
  [Serializable]
  public class ConceptException : Exception
  {
    /// <summary>
    /// Stays 0 when a constructor without an id argument is used.
    /// </summary>
    private int _id;

    public ConceptException()
    {
    }

    public ConceptException(string message, int id)
      : base(message)
    {
      _id = id;
    }

    public ConceptException(string message)
      : base(message)
    {
    }

    protected ConceptException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public ConceptException(string message, int id, Exception innerException)
      : base(message, innerException)
    {
      _id = id;
    }

    public ConceptException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    public int ID
    {
      get { return _id; }
    }

    public string Description
    {
      get
      {
        // Two newlines separate the message from the hint that Intl.Text returns for this key and
        // English text.
        return this.Message + "\n\n" + Intl.Text(@"Concept.Utils.Exception.Message", "If the problem persists, contact your administrator");
      }
    }
  }
}
