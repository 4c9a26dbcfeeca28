/*
 * Base class for skin parts that keep one resource dictionary per assembly short name, all loaded
 * from the same relative XAML path. An assembly is recorded only if it embeds the matching
 * compiled BAML. The dictionary is loaded at once on request; otherwise a null entry waits until
 * Dictionaries is enumerated. SelectCommand runs the subclass's Apply each time it executes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;

namespace Concept.Utils.Wpf
{
    public abstract class ConceptSkinComponent
    {
        private string _assemblyRelativeUri;
        private Dictionary<string, ResourceDictionary> _dictionariesByAssembly;
        private WpfCommand _selectCommand;

        public ConceptSkinComponent(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
            _dictionariesByAssembly = new Dictionary<string, ResourceDictionary>();
        }

        public string Name
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public string AssemblyRelativeUri
        {
            get
            {
                // A path set by a subclass wins. Otherwise a component named "Dark" maps to
                // "ConceptStyles/Dark.xaml".
                if (!string.IsNullOrEmpty(_assemblyRelativeUri))
                    return _assemblyRelativeUri;
                else
                    return "ConceptStyles/" + Name + ".xaml";
            }

            protected set
            {
                if(_assemblyRelativeUri != value)
                    _assemblyRelativeUri = value;
            }
        }

        public ResourceDictionary TryRegisterAssemblyDictionary(Assembly assembly, bool directLoad = false)
        {
            ResourceDictionary dictionary = null;

            // Dynamic assemblies are skipped, and the method returns null for them.
            if (!assembly.IsDynamic)
            {
                string assemblyShortName = assembly.GetName().Name;
                // Compiled XAML is embedded as BAML, so the existence check uses the .baml name,
                // e.g. "ConceptStyles/Dark.baml".
                string assemblyBamlName = AssemblyRelativeUri.Replace(".xaml", ".baml");
                bool resourceExists = ResourceHelpers.ResourceExists(assembly, assemblyBamlName);
                // Each short name is registered once. A repeat call, or an assembly without the
                // resource, leaves the map unchanged and returns null.
                if (resourceExists && !_dictionariesByAssembly.ContainsKey(assemblyShortName))
                {
                    if (directLoad)
                        dictionary = ResourceHelpers.TryLoadResourceDictionary(assemblyShortName, AssemblyRelativeUri);

                    // Without directLoad a null placeholder is stored, and Dictionaries fills it
                    // in on first enumeration.
                    _dictionariesByAssembly.Add(assemblyShortName, dictionary);
                }
            }

            return dictionary;
        }

        public void UnregisterAssembly(Assembly assembly)
        {
            string fullName = AssemblyUtils.GetAssemblyFullName(assembly);

            if (_dictionariesByAssembly.ContainsKey(fullName))
            {
                _dictionariesByAssembly.Remove(fullName);
            }
        }

        public IEnumerable<ResourceDictionary> Dictionaries
        {
            get
            {
                for( int i=0; i<_dictionariesByAssembly.Count; ++i)
                {
                    string key = _dictionariesByAssembly.Keys.ElementAt(i);

                    // The loaded dictionary replaces the placeholder, so later enumerations reuse
                    // it. If the load yields null, the next enumeration tries again.
                    if(_dictionariesByAssembly[key] == null)
                        _dictionariesByAssembly[key] = ResourceHelpers.TryLoadResourceDictionary(key, AssemblyRelativeUri);

                    yield return _dictionariesByAssembly[key];
                }
            }
        }

        public WpfCommand SelectCommand
        {
            get
            {
                // The command is created on first access, and its handler calls Apply on every
                // execution.
                if(_selectCommand == null)
                {
                    _selectCommand = new WpfCommand();
                    _selectCommand.Executed += (sender, e) => Apply();
                }

                return _selectCommand;
            }
        }

        protected abstract void Apply();
    }
}
