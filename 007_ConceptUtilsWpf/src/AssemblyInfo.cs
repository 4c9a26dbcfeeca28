using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyCopyright("© Fabrikam Software 2006-2012")]

#if DEBUG
[assembly: AssemblyConfiguration("Debug")]
#else
[assembly: AssemblyConfiguration("Release")]
#endif

[assembly: AssemblyCompany("Fabrikam Software")]
[assembly: AssemblyProduct("Concept.Utils.Wpf")]
[assembly: AssemblyTitle("Concept.Utils.Wpf")]
[assembly: AssemblyVersion("3.8.22.3803")]
[assembly: AssemblyFileVersion("3.8.22.3803")]

// Setting ComVisible to false makes the types in this assembly not visible
// to COM components.  If you need to access a type in this assembly from
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The controls' default styles are in Themes/Generic.xaml; there are no per-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
