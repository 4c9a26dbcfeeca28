/*
 * Locates and loads WPF resources compiled into assemblies. GetResourcePaths lists the keys of an
 * assembly's ".g.resources" set, and ResourceExists matches a lower-cased path against them.
 * FindResource searches a dictionary and then its merged dictionaries depth first. The
 * TryLoadResourceDictionary overloads narrow an assembly or a name down to a relative component
 * URI and return null when loading fails with an IOException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Baml2006;
using System.Xaml;

namespace Concept.Utils.Wpf
{
	public static class ResourceHelpers
	{
		public const string ResourceUriComponentString = ";component/";

		public static bool ResourceExists(string resourcePath)
		{
            // GetExecutingAssembly is the assembly that contains this class, not the caller's.
            return ResourceExists(Assembly.GetExecutingAssembly(), resourcePath);
		}

        public static bool ResourceExists(Assembly assembly, string resourcePath)
        {
            return GetResourcePaths(assembly).Contains(resourcePath.ToLower());
        }

		public static object FindResource(ResourceDictionary dictionary, string key)
		{
			var resource = dictionary[key];
			if (resource != null) return resource;

			// Merged dictionaries are searched in list order, so an earlier one wins here. A key
			// mapped to null counts as not found.
			foreach (var parent in dictionary.MergedDictionaries)
			{
				resource = FindResource(parent, key);
				if (resource != null) return resource;
			}
			return null;
		}
        public static IEnumerable<object> GetResourcePaths(Assembly assembly)
        {
            var asmName = assembly.GetName().Name;
            var resName = asmName + ".g";
            var resSetName = resName + ".resources";

            var resourceNames = assembly.GetManifestResourceNames();
            // Without this check, an assembly with no compiled XAML resources would make the
            // ResourceManager fail instead of yielding an empty sequence.
            if (resourceNames.Length > 0 &&
                resourceNames.Contains(resSetName))
            {
                var baseLevelResourceSet = new ResourceManager(resName, assembly);
                try
                {
                    var resourceSet = baseLevelResourceSet.GetResourceSet(CultureInfo.InvariantCulture, true, true);
                    foreach (DictionaryEntry entry in resourceSet)
                        yield return entry.Key;
                }
                finally
                {
                    // Because this is an iterator, the finally block runs when enumeration ends or
                    // is disposed early, for example once Contains finds a match.
                    baseLevelResourceSet.ReleaseAllResources();
                }
            }
        }

        public static ResourceDictionary TryLoadResourceDictionary(string relativeUri)
        {
            return TryLoadResourceDictionary(Assembly.GetExecutingAssembly(), relativeUri);
        }
        public static ResourceDictionary TryLoadResourceDictionary(Assembly assembly, string relativeUri)
        {
            return TryLoadResourceDictionary(assembly.GetName().Name, relativeUri);
        }
	    public static ResourceDictionary TryLoadResourceDictionary(string assemblyName, string relativeUri)
	    {
	        // For example, assembly "App" and "Themes/Dark.xaml" give
	        // "/App;component/Themes/Dark.xaml".
	        return TryLoadResourceDictionary(new Uri(string.Format("/{0}{1}{2}", assemblyName, ResourceUriComponentString, relativeUri), UriKind.Relative));
	    }
        public static ResourceDictionary TryLoadResourceDictionary(Uri dictionaryUri)
        {
			ResourceDictionary dictionary = null;
			try
			{
				// The "as" cast returns null when the component loads but is not a
				// ResourceDictionary. Exceptions other than IOException, such as XAML parse
				// errors, propagate.
				dictionary = Application.LoadComponent(dictionaryUri) as ResourceDictionary;
            }
            catch (IOException)
            {
                Console.WriteLine(string.Format("The Uri \"{0}\" does not exists!", dictionaryUri.OriginalString));
            }

            return dictionary;
        }
    }
}
