/*
 * An XmlDataStore tied to one file. It loads the file on construction and falls back to an empty
 * store if the file is missing or fails to load. It is written back by Save, or by the finalizer
 * if it is still changed.
 */
using System.IO;

namespace Concept.Utils
{
  public class XmlConfigFile : XmlDataStore
  {
    public XmlConfigFile(string fileName)
      : this(fileName, "Root")
    { 
    }

    public XmlConfigFile(string fileName, string rootName) :base(rootName) 
    { 
      this.FileName = fileName;
      if (File.Exists(fileName))
      {
        try 
        { 
          LoadFromFile(fileName);
        }
        catch 
        { 
          Clear(); 
        }
      }
      else 
        Clear();
      // Loading or clearing does not count as a change, so an untouched file is not rewritten.
      Changed = false;
    }

    ~XmlConfigFile()
    {
      if (Changed) 
        Save();
    }

    public string FileName { get; private set; }
    
    public void Save() 
    { 
      Changed = false;
      SaveToFile(FileName);
    }
  }
}
