/*
 * Holds, for one skin component, a resource dictionary per assembly, keyed by assembly full name
 * and read from an assembly-relative XAML path. TryRegisterAssemblyDictionary records only
 * assemblies that contain the compiled BAML for that path. It either loads the dictionary at once
 * or stores null, and enumerating Dictionaries later loads any null entry. SelectCommand calls the
 * subclass's Apply.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Concept.Utils.Wpf
{
  public abstract class ConceptSkinComponent
  {    
    #region Fields

    private string _assemblyRelativeUri;
    private Dictionary<string, ResourceDictionary> _dictionariesByAssembly;
    
    #endregion

    #region Properties

    public string Name { get; private set; }

    public string DisplayName { get; private set; }

    public string AssemblyRelativeUri
    {
      // With no explicit value the path is built from Name, e.g. Name "Dark" gives
      // "ConceptStyles/Dark.xaml".
      get { return !string.IsNullOrEmpty(_assemblyRelativeUri) ? _assemblyRelativeUri : "ConceptStyles/" + Name + ".xaml"; }
      protected set { if (_assemblyRelativeUri != value) _assemblyRelativeUri = value; }
    }

    public IEnumerable<ResourceDictionary> Dictionaries
    {
      get 
      { 
        // Walking by position lets the loop write loaded dictionaries back into the map. ElementAt
        // re-walks the keys on each step. An entry still null is loaded again on every
        // enumeration.
        for (int index = 0; index < _dictionariesByAssembly.Count; index++)
        {            
          string assemblyFullName = _dictionariesByAssembly.Keys.ElementAt(index);
          if (_dictionariesByAssembly[assemblyFullName] == null)
            _dictionariesByAssembly[assemblyFullName] = ResourceHelpers.TryLoadResourceDictionary(assemblyFullName, AssemblyRelativeUri);           
          yield return _dictionariesByAssembly[assemblyFullName];
        }
      }
    }
    
    #endregion

    #region Constructors

    public ConceptSkinComponent(string name, string displayName)
    {
      Name = name;
      DisplayName = displayName;

      _dictionariesByAssembly = new Dictionary<string, ResourceDictionary>();
    }

    #endregion

    #region Methods

    public ResourceDictionary TryRegisterAssemblyDictionary(Assembly assembly, bool directLoad = false)
    {
      ResourceDictionary result = null;

      // Dynamic assemblies are skipped and yield null.
      if (!assembly.IsDynamic)
      {        
        string assemblyFullName = AssemblyUtils.GetAssemblyFullName(assembly);
        // Compiled XAML is embedded as BAML, so "ConceptStyles/Dark.xaml" is checked as
        // "ConceptStyles/Dark.baml".
        string baml = AssemblyRelativeUri.Replace(".xaml", ".baml");

        // An assembly that is already registered keeps its existing entry, and the call returns
        // null.
        if (ResourceHelpers.ResourceExists(assembly, baml) && !_dictionariesByAssembly.ContainsKey(assemblyFullName))
        {
          // Without directLoad a null placeholder is stored, and the Dictionaries getter fills it
          // in later.
          if (directLoad)
            result = ResourceHelpers.TryLoadResourceDictionary(assemblyFullName, AssemblyRelativeUri);

          _dictionariesByAssembly.Add(assemblyFullName, result);
        }
      }

      return result;
    }

    public void UnregisterAssembly(Assembly assembly)
    {
      string assemblyFullName = AssemblyUtils.GetAssemblyFullName(assembly);

      // Unregistering an assembly that was never registered does nothing.
      if (_dictionariesByAssembly.ContainsKey(assemblyFullName))
        _dictionariesByAssembly.Remove(assemblyFullName);
    }

    protected abstract void Apply();

    #endregion

    #region Commands

    private WpfCommand _selectCommand;
    public WpfCommand SelectCommand
    {
      get
      {
        // The command is created once, on first access, and each execution calls Apply.
        if (_selectCommand == null)
        {
          _selectCommand = new WpfCommand();
          _selectCommand.Executed += (sender, e) => Apply();          
        }
        return _selectCommand;
      }
    }

    #endregion
  }
}
