/*
 * Helper functions for WPF resources stored in an assembly. They can list the keys in the compiled
 * "<name>.g.resources" bundle, test whether a path is among those keys, and search a
 * ResourceDictionary and its merged dictionaries for a key. They can also load a
 * ResourceDictionary from a pack-style relative URI and return null when the file is missing.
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

namespace Concept.Utils.Wpf
{
    public static class ResourceHelpers
    {
        #region CONSTANTS

        public const string ResourceUriComponentString = ";component/";

        #endregion //CONSTANTS

        #region ResourceExists

        public static bool ResourceExists(string resourcePath)
        {
            // GetExecutingAssembly is the assembly that contains this helper, not the caller's
            // assembly.
            return ResourceExists(Assembly.GetExecutingAssembly(), resourcePath);
        }

        public static bool ResourceExists(Assembly assembly, string resourcePath)
        {
            // The path is lowercased before the compare, so it matches only keys stored in
            // lowercase. The compare is ordinal string equality on the enumerated keys.
            return GetResourcePaths(assembly).Contains(resourcePath.ToLower());
        }

        #endregion //ResourceExists

        #region FindResource

        public static object FindResource(ResourceDictionary dictionary, string key)
        {
            // The indexer yields null for a missing key, so a key stored with a null value is also
            // treated as missing.
            object rd = dictionary[key];
            if (rd != null)
            {
                return rd;
            }
            // Depth-first search: local entries win, then merged dictionaries in list order, and
            // the first non-null match is returned.
            foreach (ResourceDictionary mergedDictionary in dictionary.MergedDictionaries)
            {
                rd = FindResource(mergedDictionary, key);
                if (rd != null)
                {
                    return rd;
                }
            }
            return null;
        }

        #endregion

        #region GetResourcePaths

        /// <summary>
        /// An iterator, so none of this runs until the result is enumerated. An assembly without
        /// the bundle yields an empty sequence.
        /// </summary>
        public static IEnumerable<object> GetResourcePaths(Assembly assembly)
        {
            string resourcesName = assembly.GetName().Name + ".g";

            string resourcesNameAndExtension = resourcesName + ".resources";                      // embedded resources (xaml + images)
            string[] manifestResourceNames = assembly.GetManifestResourceNames();
            // Checking the manifest first avoids the exception ResourceManager throws when the
            // bundle does not exist.
            if (manifestResourceNames.Length > 0 && manifestResourceNames.Contains(resourcesNameAndExtension))
            {
                ResourceManager resourceManager = new ResourceManager(resourcesName, assembly);
                try
                {
                    // Invariant culture with createIfNotExists and tryParents set reads the
                    // neutral bundle itself.
                    var resourceSet = resourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
                    foreach (var resource in resourceSet)
                    {
                        yield return ((DictionaryEntry) resource).Key;
                    }
                }
                finally
                {
                    // Runs when enumeration finishes or the enumerator is disposed early, such as
                    // by Contains stopping at a match.
                    resourceManager.ReleaseAllResources();
                }
            }
        }


        #endregion

        #region TryLoadResourceDirectory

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
            // Example: assemblyName "MyLib" and relativeUri "Themes/Generic.xaml" give
            // "/MyLib;component/Themes/Generic.xaml".
            Uri dictionaryUri = new Uri(string.Format("/{0}{1}{2}", assemblyName,
                                                      ResourceUriComponentString, relativeUri),
                                        UriKind.Relative);
            return TryLoadResourceDictionary(dictionaryUri);
        }
        
        public static ResourceDictionary TryLoadResourceDictionary(Uri dictionaryUri)
        {
            ResourceDictionary dic = null;
            try
            {
                // The "as" cast returns null when the loaded component is not a
                // ResourceDictionary.
                dic = Application.LoadComponent(dictionaryUri) as ResourceDictionary;
            }
            catch (IOException)
            {
                // Only IOException is caught, which covers a missing resource. Any other
                // exception, such as a XAML parse error, reaches the caller.
                Console.WriteLine(string.Format("The Uri \"{0}\" does not exists!", dictionaryUri.OriginalString));
            }
            return dic;
        }

        #endregion //TryLoadResourceDirectory
    }
}
