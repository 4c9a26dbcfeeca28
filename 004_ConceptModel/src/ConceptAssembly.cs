using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Concept.Utils;

namespace Concept.Model {
	/// <summary> An instance of this class stores the information about some assembly, creates class factories for the concept classes in it,
	/// and stores the information about editors available for these concept classes.
	/// This class is also responsible for loading an assembly, checking its compatibility with current system, and creation
	/// of the instance of this class.
	/// </summary>
	public class ConceptAssembly {
		#region static fields
		/// <summary> List of the types of the classes that are editors for some conceptClasses. </summary>
		private static List<Tuple<Type, string, Type>> _editControls = new List<Tuple<Type, string, Type>>();
		#endregion //static fields

		/// <summary> Concept types contained in this assembly. It includes all concept types,
		/// derived from ConceptElement that aren't abstract, and visible.
		/// </summary>
		private List<Type> _conceptTypes;

		/// <summary> Class factories for each of the concept types in <see cref="_conceptTypes"/>. Exactly one factory for each element of
		/// _conceptTypes list.
		/// </summary>
		private List<ConceptFactory> _factories;

		/// <summary> Static constructor.
		/// </summary>
		static ConceptAssembly() { }

		/// <summary> Try to load an assembly into the current (used) domain. Load all concept types visible to the user.
		/// </summary>
		/// <param name="assembly"> The assembly to load into the app domain. MUST NOT be null.
		/// </param>
		/// <param name="messageCollector"> The collector of the messages that appear during the loading and class creation. Contains
		/// messages about the problems that occur.
		/// </param>
		/// <returns> The created ConceptAssembly object, or null if failed to load.
		/// </returns>
		/// <remarks> Postcondition: if failed to load then <paramref name="messageCollector"/> contains some messages about proplems.
		/// </remarks>
		public static ConceptAssembly LoadAssembly(Assembly assembly, IMessageCollector messageCollector = null) {
			// The whole scan either yields one ConceptAssembly or null. A failure on any type
			// discards the partial result.
			try {
				ConceptAssembly loadedAssembly = new ConceptAssembly();
				loadedAssembly.Assembly = assembly;
				// create a list of system types contains in current assembly
				foreach (Type type in assembly.GetTypes()) {
					//use concept signature to determine assembly subclasses of ConceptElement
					if (!type.IsAbstract && type.IsSubclassOf(typeof(ConceptElement)) && type.GetAttributeVisible()) {
						// Guards against adding the same type twice, which keeps exactly one
						// factory per type, matched by index with _conceptTypes.
						if (loadedAssembly._conceptTypes.IndexOf(type) == -1) {
							loadedAssembly._conceptTypes.Add(type);						
							loadedAssembly._factories.Add(new ConceptFactory(type));
						}
					}

					//user interface 
					if (!type.IsA(typeof(ConceptElement))) {
						// store type into editor if the class has arguments
						foreach (ConceptViewAttribute attribute in type.GetCustomAttributes(typeof(ConceptViewAttribute), true).Cast<ConceptViewAttribute>()) {
							// Only ConceptViewAttribute is registered here, and it goes into this
							// class's own static list, separate from PluginClassManager's list.
							AddEditControl(attribute.Type, type, attribute.Subject);
						}
					}
				}
				// Runs only after all types have been scanned without an exception.
				ConceptModelUtils.LoadDictionary(assembly);

				return loadedAssembly;
			} catch (Exception ex) {
				// The message goes to the collector when there is one, and otherwise to the
				// diagnostic output.
				if(messageCollector == null) {
					// better debugging for plugins
					ConceptUtilsUtils.WriteDiagnostic(String.Format("The following error occured loading \"{0}\" assembly :\n{1}", assembly.FullName, ex.Message));
				} else {
					messageCollector.Add(Intl.Format("Concept.Model.PluginClassManager.LoadAssemblyFailed", "Failed to load assembly {0}.", assembly.FullName));
				}
				return null;
			}
		}

		/// <summary> Registers an editor for a model type in a static list.
		/// </summary>
		/// <param name="modelType"> The type of ConceptElement derived class - concept class - that could be edited.
		/// </param>
		/// <param name="editorType"> The type of the editor control - the control that have the public 2-argument constructor,
		/// which arguments are (objects of model type, IEditorContext) - and the type editorType is derived from Control class. This type must be able
		/// to edit the model type.
		/// </param>
		/// <param name="subject"> The subType label is used as a key to select an editor for model.
		/// </param>
		private static void AddEditControl(Type modelType, Type editorType, string subject = "") {
			// The first registration for a given model type and subject wins.
			if (!_editControls.Any(pair => pair.Item1 == modelType && pair.Item2 == subject)) {
				_editControls.Add(new Tuple<Type, string, Type>(modelType, subject, editorType));
			}
		}

		/// <summary> Default constructor.
		/// </summary>
		public ConceptAssembly() {
			// Both lists must exist before LoadAssembly fills them.
			_conceptTypes = new List<Type>();
			_factories = new List<ConceptFactory>();
		}

		/// <summary> The assembly, from which this ConceptAssembly object was made.
		/// </summary>
		public Assembly Assembly { get; set; }

		/// <summary> Class factories for each of the concept classes in this assembly.
		/// </summary>
		public IEnumerable<ConceptFactory> Factories {get {return _factories;} }

		/// <summary> The concept classes in this assembly (classes, derived from ConceptElement).
		/// </summary>
		public IEnumerable<Type> ConceptTypes { get { return _conceptTypes; } }

		/// <summary> All the types in this assembly.
		/// </summary>
		public IEnumerable<Type> Types { get { return Assembly.GetTypes(); } }
	}
}
