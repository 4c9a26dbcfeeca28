/*
 * Keeps a registry of skins and skin colors and swaps their resource dictionaries in and out of
 * the application's merged dictionaries. Initialize offers every loaded assembly to each
 * registered skin and color, then subscribes so that assemblies loaded later are offered too. The
 * selected skin and color are persisted by name in UserPreference.UserOptions, while _lastSkin and
 * _lastSkinColor record what is currently merged. Applying a skin or color removes the previous
 * dictionaries, adds the new ones, stores the name and raises a change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Exposes the objects which enables the choose of the user interface skin.
	/// </summary>
	public static class ConceptStyle
	{
		/// <summary>
		/// Keys under which the selected skin and skin color names are persisted in the user
		/// options.
		/// </summary>
		private const string SelectedSkinEntry = "Concept.Utils.Wpf.ConceptStyle.SelectedSkin";
		private const string SelectedSkinColorEntry = "Concept.Utils.Wpf.ConceptStyle.SelectedSkinColor";
		
		public const string DefaultWindowStyleKey = "ConceptWindowStyle";
		public const string DefaultChildWindowStyleKey = "ConceptChildWindowStyle";

		public const string ConceptSkinComponentsPath= "ConceptStyles/";

		/// <summary>
		/// Registries looked up by name; the Add methods reject duplicate names, so each name
		/// appears at most once.
		/// </summary>
		private static readonly List<ConceptSkin> _skins = new List<ConceptSkin>();
		private static readonly List<ConceptSkinColor> _skinColors = new List<ConceptSkinColor>();

		public static void Initialize()
		{
			TryRegisterAssemblyForSkinsAndColors(Assembly.GetExecutingAssembly());
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())			
				TryRegisterAssemblyForSkinsAndColors(assembly);

			// Later assembly loads reach TryRegisterAssemblyForSkinsAndColors through this
			// handler, so skins can pick up dictionaries from plugins loaded after startup.
			ConceptUtilsUtils.ApplicationAssembliesCollectionChanged.Event += new EventHandler(ApplicationAssembliesCollectionChangedEvent);
		}

		/// <summary>
		/// Falls back to the most recently added skin or color only when the persisted name matches
		/// nothing registered, including when no name has been stored yet.
		/// </summary>
		public static void LoadLast()
		{
			if (SelectedSkin == null && _skins.Count > 0)
				ApplySkin(_skins.Last());
			if (SelectedSkinColor == null && _skinColors.Count > 0)
				ApplySkinColor(_skinColors.Last());
		}

		/// <summary>
		/// When true, resource changes are not wrapped in BeginInit/EndInit, so each merged
		/// dictionary change takes effect on its own instead of as one batch.
		/// </summary>
		public static bool DebugMode { get; set; }
		
		private static void ApplicationAssembliesCollectionChangedEvent(object sender, EventArgs e)
		{
			// Only collection-change arguments carry NewItems; any other event arguments are
			// ignored.
			NotifyCollectionChangedEventArgs args = e as NotifyCollectionChangedEventArgs;
			if (args != null)
			{
				try
				{
					if (!DebugMode) System.Windows.Application.Current.Resources.BeginInit();

					foreach (Assembly assembly in args.NewItems)					
						 TryRegisterAssemblyForSkinsAndColors(assembly);
				}
				finally
				{
					if (!DebugMode) System.Windows.Application.Current.Resources.EndInit();
				}
			}
		}

		/// <summary>
		/// Each skin and color returns a dictionary only when the assembly supplies one for it;
		/// only the currently selected ones are merged live, so the visible theme gains components
		/// from a newly loaded assembly without being reapplied.
		/// </summary>
		private static void TryRegisterAssemblyForSkinsAndColors(Assembly assembly)
		{
			foreach (ConceptSkin conceptSkin in _skins)
			{
				ResourceDictionary dictionary = conceptSkin.TryRegisterAssemblyDictionary(assembly, true);
				if (conceptSkin == SelectedSkin && dictionary != null) AddApplicationDictionary(dictionary);
			}

			foreach (ConceptSkinColor conceptSkinColor in _skinColors)
			{
				ResourceDictionary dictionary = conceptSkinColor.TryRegisterAssemblyDictionary(assembly, true);
				if (conceptSkinColor == SelectedSkinColor && dictionary != null) AddApplicationDictionary(dictionary);
			}
		}

		/// <summary>
		/// Raised with a null sender because the class is static.
		/// </summary>
		public static event EventHandler<ConceptSkinArgs> ConceptSkinChanged;
		
		private static void OnConceptSkinChanged(ConceptSkinArgs e)
		{
			if (ConceptSkinChanged != null)
				ConceptSkinChanged(null, e);
		}

		public static IEnumerable<ConceptSkin> Skins
		{
			get { return _skins; }
		}

		/// <summary>
		/// Duplicate names throw. The skin is applied immediately when it matches the persisted
		/// selection, or when nothing is persisted and it is the first skin; e.g. with no stored
		/// name, AddSkin("Dark") applies and stores "Dark", so a later AddSkin("Light") is only
		/// registered.
		/// </summary>
		public static void AddSkin(string name, Uri absoluteUri)
		{
			if (!ContainsSkin(name))
			{
				_skins.Add(new ConceptSkin(name, absoluteUri));

				if ((name == SelectedSkinName) ||
					(SelectedSkinName == string.Empty	&& _skins.Count == 1))
					ApplySkin(name);
			}
			else
				throw new NotSupportedException(string.Format("The skin \"{0}\" already exist in the disctionary", name));
		}

		/// <summary>
		/// Same registration and auto-apply rule as the Uri overload, for skins built from a name
		/// and optional display name.
		/// </summary>
		public static void AddSkin(string name, string displayName = "")
		{
			if (!ContainsSkin(name))
			{
				_skins.Add(new ConceptSkin(name, displayName));

				if ((name == SelectedSkinName) ||
					(SelectedSkinName == string.Empty && _skins.Count == 1))
					ApplySkin(name);
			}
			else
				throw new NotSupportedException(string.Format("The skin \"{0}\" already exist in the disctionary", name));
		}

		/// <summary>
		/// Only drops the registry entry; does nothing for an unknown name, and dictionaries
		/// already merged stay in the application resources until another skin is applied.
		/// </summary>
		public static void RemoveSkin(string name)
		{
			ConceptSkin skin = FindSkin(name);
			if (skin != null)
				_skins.Remove(skin);
		}

		public static void ApplySkin(string name)
		{
			ConceptSkin skin = FindSkin(name);
			if (skin != null)
				ApplySkin(skin);
			else
				throw new NotSupportedException(string.Format("The skin \"{0}\" does not exist in the dictionary", name));
		}

		/// <summary>
		/// Skin whose dictionaries are currently merged into the application; null until the first
		/// apply.
		/// </summary>
		private static ConceptSkin _lastSkin;
		public static void ApplySkin(ConceptSkin skin)
		{
			// Reapplying the same skin instance does nothing and raises no event.
			if (_lastSkin != skin)
			{
				try
				{
					if (!DebugMode) System.Windows.Application.Current.Resources.BeginInit();
					// The old skin's dictionaries are removed first so that only one skin's
					// resources stay merged.
					if (_lastSkin != null) RemoveApplicationDictionaries(_lastSkin.Dictionaries);
					AddApplicationDictionaries(skin.Dictionaries);

				}
				finally
				{
					if (!DebugMode) System.Windows.Application.Current.Resources.EndInit();
				}
				// The name is persisted only after the merge completes, and the event receives the
				// previous skin before _lastSkin is overwritten.
				SelectedSkinName = skin.Name;
				OnConceptSkinChanged(new ConceptSkinArgs(_lastSkin, skin));
				_lastSkin = skin;
			}
		}

		/// <summary>
		/// Scopes a skin to one element: all of the element's merged dictionaries are replaced,
		/// while the application resources, the persisted selection, _lastSkin and the change event
		/// are left untouched.
		/// </summary>
		public static void ApplySkin(string name, FrameworkElement element)
		{
			ConceptSkin skin = FindSkin(name);
			if (skin != null)
			{
				element.Resources.MergedDictionaries.Clear();
				foreach (ResourceDictionary dictionary in skin.Dictionaries)
					element.Resources.MergedDictionaries.Add(dictionary);
			}
			else
				throw new NotSupportedException(string.Format("The skin \"{0}\" does not exist in the dictionary", name));
		}

		public static string SelectedSkinName
		{
			get 
			{
				// Returns an empty string when nothing has been stored, which AddSkin treats as no
				// selection.
				return UserPreference.UserOptions.ReadString(SelectedSkinEntry, string.Empty);
			}
			private set
			{
				UserPreference.UserOptions.WriteString(SelectedSkinEntry, value);
			}
		}

		/// <summary>
		/// Null when the persisted name matches no registered skin, e.g. before that skin has been
		/// added.
		/// </summary>
		public static ConceptSkin SelectedSkin
		{
			get 
			{
				return FindSkin(SelectedSkinName); 
			}
		}

		/// <summary>
		/// Affects skins only; skin colors keep their registrations for the assembly.
		/// </summary>
		public static void UnregisterSkinAssembly(Assembly assembly)
		{
			foreach (ConceptSkin conceptSkin in _skins)
				conceptSkin.UnregisterAssembly(assembly);
		}

		private static bool ContainsSkin(string name)
		{
			return FindSkin(name) != null;
		}

		private static ConceptSkin FindSkin(string name)
		{
			// Exact, case-sensitive match on Name; returns null when no skin has the name.
			return _skins.FirstOrDefault(skin => (skin.Name == name));
		}

		public static event EventHandler<ConceptSkinColorArgs> ConceptSkinColorChanged;

		private static void OnConceptSkinColorChanged(ConceptSkinColorArgs e)
		{
			if (ConceptSkinColorChanged != null)
				ConceptSkinColorChanged(null, e);
		}

		public static IEnumerable<ConceptSkinColor> SkinColors
		{
			get { return _skinColors; }
		}

		/// <summary>
		/// Same duplicate check and auto-apply rule as AddSkin, tracked independently of the skin
		/// selection.
		/// </summary>
		public static void AddSkinColor(string name, Color representativeColor)
		{
			if (!ContainsSkinColor(name))
			{
				_skinColors.Add(new ConceptSkinColor(name, representativeColor));

				if ((name == SelectedSkinColorName) ||
					(SelectedSkinColorName == string.Empty && _skinColors.Count == 1))
					ApplySkinColor(name);
			}
			else
				throw new NotSupportedException(string.Format("The skin color \"{0}\" already exist in the disctionary", name));
		}

		public static void RemoveSkinColor(string name)
		{
			ConceptSkinColor skinColor = FindSkinColor(name);
			if (skinColor != null)
				_skinColors.Remove(skinColor);
		}

		public static void ApplySkinColor(string name)
		{
			ConceptSkinColor skinColor = FindSkinColor(name);
			if (skinColor != null)
				ApplySkinColor(skinColor);
			else
				throw new NotSupportedException(string.Format("The skin color \"{0}\" does not exist in the dictionary", name));
		}

		private static ConceptSkinColor _lastSkinColor;
		/// <summary>
		/// Mirrors ApplySkin for colors; the color dictionaries are swapped without touching the
		/// merged skin dictionaries.
		/// </summary>
		public static void ApplySkinColor(ConceptSkinColor skinColor)
		{
			if (_lastSkinColor != skinColor)
			{
				try
				{
					if (!DebugMode) System.Windows.Application.Current.Resources.BeginInit();
					if (_lastSkinColor != null) RemoveApplicationDictionaries(_lastSkinColor.Dictionaries);
					AddApplicationDictionaries(skinColor.Dictionaries);

				}
				finally
				{
					if (!DebugMode) System.Windows.Application.Current.Resources.EndInit();
				}
				SelectedSkinColorName = skinColor.Name;
				OnConceptSkinColorChanged(new ConceptSkinColorArgs(_lastSkinColor, skinColor));
				_lastSkinColor = skinColor;
			}
		}

		/// <summary>
		/// Replaces only the given element's merged dictionaries with the color's; nothing is
		/// persisted and no event is raised.
		/// </summary>
		public static void ApplySkinColor(string name, FrameworkElement element)
		{
			ConceptSkinColor skinColor = FindSkinColor(name);
			if (skinColor != null)
			{
				try
				{
					if (!DebugMode) System.Windows.Application.Current.Resources.BeginInit();

					element.Resources.MergedDictionaries.Clear();
					foreach (ResourceDictionary dictionary in skinColor.Dictionaries)
						element.Resources.MergedDictionaries.Add(dictionary);


				}
				finally
				{
					if (!DebugMode) System.Windows.Application.Current.Resources.EndInit();
				}
				
			}
			else
				throw new NotSupportedException(string.Format("The skin color \"{0}\" does not exist in the dictionary", name));
		}

		public static string SelectedSkinColorName
		{
			get
			{
				// Empty string when no color name has been stored yet.
				return UserPreference.UserOptions.ReadString(SelectedSkinColorEntry, string.Empty);
			}
			private set
			{
				UserPreference.UserOptions.WriteString(SelectedSkinColorEntry, value);
			}
		}

		public static ConceptSkinColor SelectedSkinColor
		{
			get
			{
				return FindSkinColor(SelectedSkinColorName);
			}
		}

		private static bool ContainsSkinColor(string name)
		{
			return FindSkinColor(name) != null;
		}

		private static ConceptSkinColor FindSkinColor(string name)
		{
			return _skinColors.FirstOrDefault(skinColor => (skinColor.Name == name));
		}

		private static void RemoveApplicationDictionaries(IEnumerable<ResourceDictionary> dictionaries)
		{
			foreach (ResourceDictionary dictionary in dictionaries)
				RemoveApplicationDictionary(dictionary);
		}

		private static void AddApplicationDictionaries(IEnumerable<ResourceDictionary> dictionaries)
		{
			foreach (ResourceDictionary dictionary in dictionaries)
				AddApplicationDictionary(dictionary);
		}

		private static void AddApplicationDictionary(ResourceDictionary dictionary)
		{
			System.Windows.Application.Current.Resources.MergedDictionaries.Add(dictionary);
		}

		private static void RemoveApplicationDictionary(ResourceDictionary dictionary)
		{
			System.Windows.Application.Current.Resources.MergedDictionaries.Remove(dictionary);
		}
	}

	/// <summary>
	/// Arguments for ConceptSkinChanged; OldSkin is null on the first apply.
	/// </summary>
	public class ConceptSkinArgs : EventArgs
	{
		public ConceptSkinArgs(ConceptSkin oldSkin, ConceptSkin newSkin)
		{
			OldSkin = oldSkin;
			NewSkin = newSkin;
		}

		public ConceptSkin OldSkin { get; private set; }
		
		public ConceptSkin NewSkin { get; private set; }
	}

	public class ConceptSkinColorArgs : EventArgs
	{
		public ConceptSkinColorArgs(ConceptSkinColor oldSkinColor, ConceptSkinColor newSkinColor)
		{
			OldSkinColor = oldSkinColor;
			NewVSkinColor = newSkinColor;
		}

		public ConceptSkinColor OldSkinColor { get; private set; }

		/// <summary>
		/// Holds the newly applied color; OldSkinColor is null on the first apply.
		/// </summary>
		public ConceptSkinColor NewVSkinColor { get; private set; }
	}
}
