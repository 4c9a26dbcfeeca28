using System.IO;

namespace Concept.Utils
{
	/// <summary>
	/// XML @Config File
  /// 
  /// A configuration file is similar to binary object storage; it is can be used to store
  /// binary objects by giving each object a name and the entire set can be pulled directly
  /// into an object. It is meant to store user settings and other system configuration file.
  /// 
  /// <code>
  /// string path = Path.Combine(SystemSettings.StorageRoot, "SystemSpecific.cfg");
  /// config = new XmlConfigFile(path);
  /// MyData data = config.GetObject<MyData>("SpecificObject");
  /// </code>
	/// </summary>
	public class XmlConfigFile : XmlDataStore
	{
    /// <summary>
    /// Open an existing configuration file or create a new one.
    /// </summary>
    /// <param name="fileName">File name to open or save</param>
    public XmlConfigFile(string fileName) : this(fileName, "Root")
    {
    }
    /// <summary>
    /// Open an existing configuration file or create a new one.
    /// </summary>
    /// <param name="fileName">File name to open or save</param>
    /// <param name="rootName">Custom root name</param>
    public XmlConfigFile(string fileName, string rootName)
      : base(rootName)
    {
      FileName = fileName;

      // A missing or unreadable file both yield an empty store, so the constructor never throws
      // for a bad file.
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
      {
        Clear();
      }

      // initialize as unchanged
      Changed = false;
    }

    /// <summary>
    /// Check whether or not the configuration has changed and, if so, make sure the file is
    /// saved before closing.
    /// </summary>
    ~XmlConfigFile()
    {
      // This runs on the finalizer thread at an unpredictable time, so Save should be called
      // explicitly when the data must be on disk.
      if (Changed)
        Save();
    }

		/// <summary>
		/// The filename for the XML configuration file.
		/// </summary>
    public string FileName { get; private set; }

		/// <summary>
		/// Save the entire configuration to file.
		/// </summary>
    public void Save()
    {
      // no longer changed
      Changed = false;

      SaveToFile(FileName);
    }
  }
}
