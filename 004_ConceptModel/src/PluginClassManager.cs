using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using Concept.Utils;
using static Concept.Utils.UserPreference;
using System.Collections.ObjectModel;

namespace Concept.Model {
	/// <summary>
	/// Static registry of plugin assemblies, their ConceptElement types, factories and editor
	/// controls. Nothing here is locked except factory loading and rebuilding, so loading is
	/// expected to run from one thread.
	/// </summary>
	public static class PluginClassManager {
		#region static/constants fields
		/// <summary> User option entry where the paths of the plugin assemblies are stored </summary>
		public const string EntryPluginFiles = "Plugins";
		/// <summary> For each loaded Assembly there is a record here with non-null value.  </summary>
		private static Dictionary<string, Assembly> _filePathToAssembly = new Dictionary<string, Assembly>();
		/// <summary>
		/// Full path to the exception message of a failed load. A path found here is never retried
		/// by LoadAssembly(string, ...).
		/// </summary>
		private static Dictionary<string, string> _loadingFailedAssemblies = new Dictionary<string, string>();
		/// <summary>
		/// Each entry is (model type, subject, editor type). Only the first editor registered for a
		/// given model type and subject is kept.
		/// </summary>
		private static List<Tuple<Type, string, Type>> _editControls = new List<Tuple<Type, string, Type>>();
		/// <summary>
		/// Number of assemblies in the app domain at the last scan. SynchronizeWithLoadedAssembly
		/// rescans only when this count grows.
		/// </summary>
		private static Int32 _lastAssembliesCount;
		private static List<Type> _conceptElementClassList = new List<Type>();
		#region allFactories variables
		/// <summary> Contains all the registered ConceptFactory from plugins, 
		/// including factories of internals class ConceptElement (use <see cref="_internalFactories"/> instead)
		/// and from classes outside assemblies (use <see cref="_externalAssemblies"/> instead)</summary>
		private static ConceptFactories _allFactories = new ConceptFactories();
		/// <summary> The synchronisationLock used to protect atomic access to <see cref="_allFactories"/> </summary>
		private static object _lockAllFactories = new object();
		/// <summary>
		/// Factories for ConceptElement subclasses found in loaded plugins. The object is also the
		/// lock taken while a plugin is being scanned.
		/// </summary>
		private static ConceptFactories _internalFactories = new ConceptFactories();
		/// <summary> Set when factories are added or removed, reset when <see cref="_allFactories"/> is rebuilt </summary>
		private static bool _hasFactoriesChanged = true;
		/// <summary>
		/// Created by the static constructor, so it is never null once the class is in use.
		/// </summary>
		private static List<ConceptAssembly> _externalAssemblies = null;
		#endregion allFactories variables
		#endregion static/constants fields

		#region constructors
		/// <summary> Called on first use of the class </summary>
		static PluginClassManager() {
			// Must run before any member touches _externalAssemblies, since Find and Add would
			// throw on null.
			InitializeExternalsAssemblies();
		}
		#endregion //constructors

		/// <summary> Gets filePaths in the form of an UnmodifiableDictionary </summary>
		public static ReadOnlyDictionary<string, Assembly> FilePathToAssembly {
			get {
				// Wraps the live dictionary rather than a snapshot, so loads made later show
				// through. Failed loads appear with a null value.
				return new ReadOnlyDictionary<string, Assembly>(_filePathToAssembly);
			}
		}

		/// <summary> Gets a list of all assemblies currently loaded in the application domain.
		/// Then keep track of the assemblies that are loaded several times. </summary>
		public static IDictionary<string, IList<string>> GetConflictingAssemblies() {
			// Dynamic assemblies are skipped below because they have no CodeBase to report.
			Assembly[] allAssemblies = AppDomain.CurrentDomain.GetAssemblies();

			List<KeyValuePair<string, string>> conflictingAssemblies = new List<KeyValuePair<string, string>>();
			foreach (Assembly assembly in allAssemblies) {
				if (!assembly.IsDynamic) {
					KeyValuePair<string, string> pair = new KeyValuePair<string, string>(assembly.GetName().Name, assembly.CodeBase);
					conflictingAssemblies.Add(pair);
				}
			}

			Dictionary<string, IList<string>> exceptionsContainer = new Dictionary<string, IList<string>>();

			for (Int32 i = 0; i < conflictingAssemblies.Count; i++) {
				KeyValuePair<string, string> couple1 = conflictingAssemblies[i];
				// j only advances when no match is removed, because Remove shifts the next item
				// into index j. Each duplicate is reported once and not compared again.
				for (Int32 j = i + 1; j < conflictingAssemblies.Count; ) {
					KeyValuePair<string, string> couple2 = conflictingAssemblies[j];
					// Names are compared case-insensitively. For example, "Foo" and "foo" loaded
					// from two paths give the entry "Foo" -> [path1, path2].
					if (String.Compare(couple1.Key, couple2.Key, true) == 0) {
						if (!exceptionsContainer.ContainsKey(couple1.Key)) {
							List<string> assWithExceptionList = new List<string>();
							exceptionsContainer.Add(couple1.Key, assWithExceptionList);
							exceptionsContainer[couple1.Key].Add(couple1.Value);
						}
						exceptionsContainer[couple1.Key].Add(couple2.Value);
						conflictingAssemblies.Remove(couple2);
					} else {
						j++;
					}
				}
			}
			return exceptionsContainer;
		}

		/// <summary> Load a type of plugin (so .dll, .exe, .ldb ...), plugin could contains internal factories (ConceptFactories).
		/// Multiple loading of the same file will be ignored.
		/// </summary>
		/// <param name="filePath"> Valid path to file of plugin </param>
		public static void LoadAssembly(string filePath, IMessageCollector messageCollector) {
			// The normalised full path is the key in both dictionaries, so relative and absolute
			// spellings of one file count as the same load.
			string fullFilePath = Path.GetFullPath(filePath);
			if (!_filePathToAssembly.ContainsKey(fullFilePath) && !_loadingFailedAssemblies.ContainsKey(fullFilePath)) {
				try {
					Assembly assembly = Assembly.LoadFrom(fullFilePath); // do not use Path.Combine(Environment.CurrentDirectory, assemblyFile)
					// LoadFrom can hand back an assembly with the same identity that was already
					// loaded from another location. That case is recorded as a failure so the same
					// file is not registered twice.
					if (fullFilePath != assembly.Location) {
						throw new ConceptException("Assembly already loaded as reference");
					}
					LoadAssembly(assembly, messageCollector);
				} catch (Exception ex) {
					// Recording the failure with a null assembly stops the next call from trying
					// this path again.
					AddFilePathToDictionary(fullFilePath, null, ex.Message);
					// Without a collector, the failure is only recorded and is not logged.
					if(messageCollector != null) {
						messageCollector.Add(Intl.Format("Concept.Model.PluginClassManager.ErrorLoadingAssembly", "Error while loading assembly '{0}'. \nSee error log for more informations.", filePath));
						ConceptUtilsUtils.LogException(ex);
					}
				}
			}
		}

		/// <summary> Load each classes in assemblies and each editors which are decorated with ConceptEditor for specific loaded class. 
		/// The operation will fail silently in case an exception is thrown by an
		/// Assembly's accessor method due to a security restriction. This commonly occurs
		/// if AppDomain.Load is used to load the Assembly into only the Reflection-only context
		/// of the host application domain. To avoid this, obtain the assembly using one of
		/// the overloads of Load or LoadFrom, or by a handler of
		/// AppDomain.ReflectionOnlyAssemblyResolve event. </summary>
		/// <param name="assembly"> Valid assembly </param>
		private static void LoadAssembly(Assembly assembly, IMessageCollector messageCollector = null) {
			try {
				lock (_internalFactories) { // lock this external structure only during regular loading operations (not for the first stack initialisation)
					// create a list of system types contains in current assembly
					foreach (Type type in assembly.GetTypes()) {
						// Only direct subclasses of ConceptElement, including abstract ones, get a
						// factory. The IndexOf check stops a type that is scanned again from
						// registering a second factory.
						if (type.IsSubclassOf(typeof(ConceptElement)) && _conceptElementClassList.IndexOf(type) == -1) {
							_conceptElementClassList.Add(type);

							_internalFactories.RegisterFactory(new ConceptFactory(type));
							_hasFactoriesChanged = true;
						}


						// Model types never act as editors. Only non-model types are checked for
						// view and editor attributes.
						if (!type.IsA(typeof(ConceptElement))) {
							// store type into editor if the class has arguments
							foreach (ConceptViewAttribute attribute in type.GetCustomAttributes(typeof(ConceptViewAttribute), true).Cast<ConceptViewAttribute>()) {
								AddEditControl(attribute.Type, type, attribute.Subject);
							}
							// store information
							foreach (ConceptEditorAttribute attribute in type.GetCustomAttributes(typeof(ConceptEditorAttribute), true).Cast<ConceptEditorAttribute>()) {
								AddEditControl(attribute.Type, type, attribute.Subject);
							}
						}
					}
					// These steps run only after every type has been scanned. If GetTypes throws,
					// nothing is registered for the assembly apart from the types already added.
					ConceptModelUtils.LoadDictionary(assembly);
					ConceptUtilsUtils.ApplicationAssembliesCollectionChanged.RaiseEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, assembly, null));

					// Keyed by assembly.Location, which matches the full path key only because of
					// the Location check in the path overload.
					AddFilePathToDictionary(assembly.Location, assembly);
				}
			} catch (Exception ex) {
				// Any exception marks the assembly as failed, even though factories added before
				// the throw stay registered.
				AddFilePathToDictionary(assembly.Location, null, ex.Message);
				// better debugging for plugins
				if(messageCollector == null) {
					ConceptUtilsUtils.WriteDiagnostic(String.Format("The following error occured loading \"{0}\" assembly :\n{1}", assembly.FullName, ex.Message));
				} else {
					messageCollector.Add(Intl.Format("Concept.Model.PluginClassManager.LoadAssemblyFailed", "Failed to load assembly {0}.", assembly.FullName));
				}
			}
		}

		/// <summary> Load and instantiate each types in given file paths </summary>
		/// <param name="filePaths"> An array of plugin path (so .dll, .exe, .ldb ...) </param>
		public static void LoadAssemblies(string[] filePaths, IMessageCollector messageCollector) {
			if (filePaths != null) {
				foreach (string filePath in filePaths) {
					LoadAssembly(filePath, messageCollector);
				}

				// Duplicate detection covers the whole app domain, not only the files just loaded.
				// Results go to the console only.
				IDictionary<String, IList<string>> confList = GetConflictingAssemblies();
				foreach (string keyStr in confList.Keys) {
					System.Console.WriteLine("Conflicting assembly loaded several times: '{0}', conflicts between :", keyStr);
					IList<string> value;
					confList.TryGetValue(keyStr, out value);
					if (value != null) {
						foreach (string v in value) {
							System.Console.WriteLine(v);
						}
					}
				}
			}
		}

		/// <summary> Loads puos plugins.
		/// The format is:
		///     var filesPlugins = Preference.UserOptions.ReadStrings(PluginClassManager.EntryPluginFiles, null);
		///     PluginClassManager.LoadAssemblies(filesPlugins);
		/// </summary>
		/// <param name="iMessageCollector"> Collects the information about assemblies loading problems, like assembly of wrong version,
		///  or loading failures. See <see cref="IMessageCollector"/> for description. </param>
		public static void LoadAssembliesFromPuos(IMessageCollector iMessageCollector) {
			// Null when the option is missing, and LoadAssemblies then does nothing.
			string[] filePaths = UserOptions.ReadStrings(EntryPluginFiles, null);
			PluginClassManager.LoadAssemblies(filePaths, iMessageCollector);
		}

		/// <summary> If the <see cref="LoadAssembly"/> failed sometimes, will find messages in here. 
		/// May be used for exceptions, failed loaded assemblies etc. </summary>
		/// <param name="filePath"> Valid file path which had been processed by <see cref="LoadAssembly"/> before. </param>
		/// <returns> Null, if the assembly was loaded well. Diagnostic message, if something wrong had happened. </returns>
		public static string GetDiagnosticFor(string filePath) {
			string diagnostic;
			// Lookup is by exact string. Callers must pass the same full path that LoadAssembly
			// stored, because relative paths will not match.
			_loadingFailedAssemblies.TryGetValue(filePath, out diagnostic);
			return diagnostic;
		}

		/// <summary>
		/// Overwrites any earlier entry. A null assembly also stores the message as a load failure.
		/// </summary>
		private static void AddFilePathToDictionary(string filePath, Assembly assembly, string messageError = null) {
			if (_filePathToAssembly.ContainsKey(filePath)) {
				_filePathToAssembly[filePath] = assembly;
			} else {
				_filePathToAssembly.Add(filePath, assembly);
			}
			if (assembly == null) {
				AddLoadingFailedAssembly(filePath, messageError);
			}
		}

		private static void AddLoadingFailedAssembly(string filePath, string message) {
			if (_loadingFailedAssemblies.ContainsKey(filePath)) {
				_loadingFailedAssemblies[filePath] = message;
			} else {
				_loadingFailedAssemblies.Add(filePath, message);
			}
		}

		/// <summary> Gets the factories of all registered ConceptElement subclasses 
		/// from loaded assemblies. </summary>
		public static ConceptFactories AllFactories {
			get {
				// Synchronising runs first so assemblies loaded since the last call add their
				// factories before the rebuild check.
				lock (_lockAllFactories) {
					// check whether new signature have been added
					SynchronizeWithLoadedAssembly();

					if (_hasFactoriesChanged) {
						UpdateAllFactories();
					}
					return _allFactories;
				}
			}
		}

		/// <summary> Updates the <see cref="_allFactories"/> variable from the <see cref="_internalFactories"/>.
		/// Presuming that the <see cref="_allFactories"/> and <see cref="_internalFactories"/> are locked for writing </summary>
		private static void UpdateAllFactories() {
			// A new instance is built rather than cleared, so callers holding the previous
			// _allFactories keep an unchanged copy.
			_allFactories = new ConceptFactories();
			_allFactories.RegisterFactories(_internalFactories);

			foreach (var entry in _externalAssemblies) {
				foreach (ConceptFactory factory in entry.Factories) {
					_allFactories.RegisterFactory(factory);
				}
			}
			// Reset only after a full rebuild. If a factory registration throws, the flag stays
			// set and the next access retries.
			_hasFactoriesChanged = false;
		}

		/// <summary> Gets a list of all the classes inherited from <see cref="ConceptElement"/> </summary>
		public static IEnumerable<Type> ConceptElementClassList {
			get {
				foreach (Type type in _conceptElementClassList) {
					// Abstract types and types whose visibility attribute is off are hidden here.
					// AllConceptElementClassList returns them all.
					if (type.IsAbstract || !type.GetAttributeVisible()) {
						continue;
					}
					yield return type;
				}
			}
		}

		/// <summary>
		/// Unfiltered live list, including abstract and hidden types.
		/// </summary>
		public static IEnumerable<Type> AllConceptElementClassList {
			get {
				return _conceptElementClassList;
			}
		}

		/// <summary> Gets the edit control type registered for the given <see cref="Type"/> and a <see cref="String"/> subject.
		/// Seek for subclasses if model type is not found.
		/// </summary>
		public static Type GetEditControl(Type type, string subject = "") {
			// exact match
			Tuple<Type, string, Type> editControlType = _editControls.FirstOrDefault(pair => pair.Item1 == type && pair.Item2 == subject);
			if (editControlType != null)
				return editControlType.Item3;

			// search subclasses
			editControlType = _editControls.FirstOrDefault(pair => type.IsA(pair.Item1) && pair.Item2 == subject);
			if (editControlType != null)
				return editControlType.Item3;

			// not found 
			return null;
		}

		/// <summary> Adds to the list of available EditControls. </summary>
		/// <param name="subject"> Subtype : Post, Get </param>
		public static void AddEditControl(Type type, Type editControlType, string subject = "") {
			// First registration wins. A later editor for the same type and subject is silently
			// ignored.
			if (!_editControls.Any(pair => pair.Item1 == type && pair.Item2 == subject)) {
				_editControls.Add(new Tuple<Type, string, Type>(type, subject, editControlType));
			}
		}

		public static void SynchronizeWithLoadedAssembly() {
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			// A count check is a cheap way to skip the scan when no new assemblies have appeared.
			// Growth is assumed to mean new assemblies, since assemblies are never unloaded from
			// the domain.
			if (assemblies.Length > _lastAssembliesCount) {


				foreach (Assembly assembly in assemblies) {
					// bypass dynamic assemblies (volatile i.e. Windows.Draw.)
					if (!assembly.IsDynamic && !Assemblies.Contains(assembly)) {
						// to be included the assembly must depend on ConceptModel assembly
						AssemblyName[] referencedAssemblies = assembly.GetReferencedAssemblies();
						if (referencedAssemblies != null)
							foreach (AssemblyName ass in referencedAssemblies) {
								// Only assemblies that directly reference this model assembly,
								// compared by exact full name, are picked up.
								if (typeof(PluginClassManager).Assembly.FullName == ass.FullName) {
									if (_externalAssemblies.Find((conceptAssembly) => conceptAssembly.Assembly.FullName == assembly.FullName) == null) {
										// Goes through the internal loader, so the assembly is
										// added to _filePathToAssembly and is not rescanned on
										// later passes.
										LoadAssembly(assembly);
										break;
									}
								}
							}
					}
				}

				// Updated even when some loads failed. Failed assemblies are kept as null entries,
				// so they are not retried.
				_lastAssembliesCount = assemblies.Length;
			}
		}

		/// <summary> Returns only types in parameter types which are sons from type referenced by parentType. </summary>
		public static IEnumerable<Type> FilterTypes(IEnumerable<Type> types, Type parentType) {
			foreach (Type type in types) {
				// IsSubclassOf excludes parentType itself and interfaces.
				if (type.IsSubclassOf(parentType)) yield return type;
			}
		}

		/// <summary> Returns only visible conceptElement classes inherited from a specific type (i.e. ConceptElement). </summary>
		/// <param name="parentType"></param>
		public static IEnumerable<Type> FilteredConceptElementClassList(Type parentType) {
			return FilterTypes(ConceptElementClassList, parentType);
		}

		private static IEnumerable<System.Reflection.Assembly> Assemblies {
			get {
				// Failed loads are stored with null values, so they are filtered out here.
				return _filePathToAssembly.Values.Where((Assembly assembly) => assembly != null);
			}
		}

		#region externals assemblies
		public static void AddExternalAssembly(Assembly assembly) {
			// Compares by Assembly reference. Adding the same assembly twice throws.
			if (_externalAssemblies.Find(conceptAssembly => conceptAssembly.Assembly == assembly) == null) {
				ConceptAssembly conceptAssembly = ConceptAssembly.LoadAssembly(assembly);
				// ConceptAssembly.LoadAssembly returns null on failure. In that case nothing is
				// added and no error reaches the caller.
				if (conceptAssembly != null) {
					_externalAssemblies.Add(conceptAssembly);
					// Forces AllFactories to rebuild on next access. The same applies on removal.
					_hasFactoriesChanged = true;
				}
			} else {
				throw new NotSupportedException(String.Format("Type \"{0}\" already added in PluginClassManager.", assembly.FullName));
			}
		}

		/// <summary> Removes the given assembly from _externalAssemblies.
		/// </summary>
		public static void RemoveExternalAssembly(Assembly assembly) {
			// Removing an assembly that was never added does nothing.
			ConceptAssembly conceptAssembly = _externalAssemblies.Find(ca => ca.Assembly == assembly);
			if (conceptAssembly != null) {
				_externalAssemblies.Remove(conceptAssembly);
				_hasFactoriesChanged = true;
			}
		}

		private static void InitializeExternalsAssemblies() {
			_externalAssemblies = new List<ConceptAssembly>();
		}
		#endregion externals assemblies



	}
};
