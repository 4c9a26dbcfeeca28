/*
 * Keeps two process-wide registries, skins and skin colors, and swaps each entry's resource
 * dictionaries in and out of the application's merged resources. The chosen names are persisted
 * through UserPreference and read back on every access, while _lastSkin and _lastSkinColor
 * remember what this class actually merged in the current process. Initialize offers each loaded
 * assembly, and later each newly reported one, to the registered entries. Any dictionary yielded
 * for the currently selected entry is merged at once. Only entries already added when Initialize
 * runs take part in its initial scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;

namespace Concept.Utils.Wpf
{
    public static class ConceptStyle
    {
        #region Constant Class

        public const string DefaultWindowStyleKey = "ConceptWindowStyle";
        public const string DefaultChildWindowStyleKey = "ConceptChildWindowStyle";
        public const string ConceptSkinComponentsPath = "ConceptStyles/";

        #endregion

        #region Initialization

        public static void Initialize()
        {
            // Initialize available skins and colors
            TryRegisterAssemblyForSkinsAndColors(Assembly.GetExecutingAssembly());
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                TryRegisterAssemblyForSkinsAndColors(assembly);

            ConceptUtilsUtils.ApplicationAssembliesCollectionChanged.Event += ApplicationAssembliesCollectionChangedEvent;
        }

        /// <summary>
        /// Acts only on NotifyCollectionChangedEventArgs and treats each of its NewItems as an
        /// Assembly. The try/finally makes EndInit follow BeginInit even if a registration throws,
        /// so the application resources are not left mid-initialization.
        /// </summary>
        private static void ApplicationAssembliesCollectionChangedEvent(object sender, EventArgs e)
        {
            System.Collections.Specialized.NotifyCollectionChangedEventArgs ee = e as System.Collections.Specialized.NotifyCollectionChangedEventArgs;
            if (ee != null)
            {
                try
                {
                    // Outside DebugMode the merges are batched between BeginInit and EndInit. In
                    // DebugMode each merge takes effect on its own, so styles can be stepped
                    // through.
                    if (!DebugMode)
                        Application.Current.Resources.BeginInit();
                    foreach (var item in ee.NewItems)
                    {
                        TryRegisterAssemblyForSkinsAndColors((Assembly)item);
                    }
                }
                finally
                {
                    if (!DebugMode)
                        Application.Current.Resources.EndInit();
                }
            }
        }

        /// <summary>
        /// Mets à jour les thèmes dans le cas ou ceux-ci sont déclarés dans une dll.
        /// </summary>
        /// <param name="assembly">Assembly contenant les thèmes</param>
        private static void TryRegisterAssemblyForSkinsAndColors(Assembly assembly)
        {
            // Each entry can claim dictionaries from the assembly. A returned dictionary is merged
            // immediately only when that entry is the persisted selection, so the active look
            // picks up resources that arrive late. SelectedSkin is re-read from the preferences on
            // every pass.
            foreach (var skin in _skins)
            {
                ResourceDictionary dico = skin.TryRegisterAssemblyDictionary(assembly, true);
                if (skin == SelectedSkin && dico != null)
                    AddApplicationDictionary(dico);
            }
            foreach (var skinColor in _skinColors)
            {
                ResourceDictionary dico = skinColor.TryRegisterAssemblyDictionary(assembly, true);
                if (skinColor == SelectedSkinColor && dico != null)
                    AddApplicationDictionary(dico);
            }
        }

        #region DebugMode Property

        /// <summary>
        /// Applique les style dans l'appèl de ApplySkin() de manière susscessive pour pouvoir debugger les styles.
        /// </summary>
        public static bool DebugMode { get; set; }

        #endregion

        #region Managing all of settings.

        /// <summary>
        /// Fallback for when a persisted name matches no registered entry, so SelectedSkin or
        /// SelectedSkinColor is null; the most recently added entry is then applied. Example: with
        /// skins "A" and "B" registered, a stored name "C" applies B, while a stored "A" changes
        /// nothing. Empty lists do nothing.
        /// </summary>
        public static void LoadLast()
        {
            if (SelectedSkin == null)
                if (_skins.Count > 0)
                    ApplySkin(_skins.Last());
            if (SelectedSkinColor == null)
                if (_skinColors.Count > 0)
                    ApplySkinColor(_skinColors.Last());
        }

        #endregion

        #endregion

        #region Skin
        
        #region ConceptSkin Settings

        /// <summary>
        /// Raised with a null sender, after the dictionaries are swapped and the new name is
        /// persisted. OldSkin is null on the first application in a process.
        /// </summary>
        public static event EventHandler<ConceptSkinArgs> ConceptSkinChanged;

        private static void OnConceptSkinChanged(ConceptSkinArgs e)
        {
            if (ConceptSkinChanged != null)
            {
                ConceptSkinChanged(null, e);
            }
        }

        /// <summary>
        /// Registry kept in insertion order, which LoadLast relies on. Names are unique because
        /// AddSkin rejects duplicates.
        /// </summary>
        private static readonly List<ConceptSkin> _skins = new List<ConceptSkin>();

        /// <summary>
        /// Liste des skins
        /// </summary>
        public static IEnumerable<ConceptSkin> Skins { get { return _skins; } }

        /// <summary>
        /// Throws NotSupportedException on a duplicate name. The new skin is applied immediately
        /// when its name equals the persisted selection, or when nothing is persisted yet and it is
        /// the first one registered. Example with empty preferences: AddSkin("Dark") applies and
        /// persists Dark, and a later AddSkin("Light") only registers it.
        /// </summary>
        public static void AddSkin(string name, Uri absoluteUri)
        {
            if (!ContainsSkin(name))
            {
                _skins.Add(new ConceptSkin(name, absoluteUri));
                if (name == SelectedSkinName || (SelectedSkinName == string.Empty && _skins.Count == 1))
                    ApplySkin(name);
            }
            else
                throw new NotSupportedException(string.Format("The skin \"{0}\" already exist in the disctionary", name));
        }
        /// <summary>
        /// Same rules as the Uri overload; only the ConceptSkin constructor it uses differs.
        /// </summary>
        public static void AddSkin(string name, string displayName = "")
        {
            if (!ContainsSkin(name))
            {
                _skins.Add(new ConceptSkin(name, displayName));
                if (name == SelectedSkinName || (SelectedSkinName == string.Empty && _skins.Count == 1))
                    ApplySkin(name);
            }
            else
                throw new NotSupportedException(string.Format("The skin \"{0}\" already exist in the disctionary", name));
        }

        /// <summary>
        /// Unknown names are ignored. Only the registry changes: dictionaries already merged stay
        /// in the application, and _lastSkin still refers to the removed skin.
        /// </summary>
        public static void RemoveSkin(string name)
        {
            ConceptSkin skin = FindSkin(name);
            if (skin != null)
                _skins.Remove(skin);
        }

        /// <summary>
        /// Preference key under which the selected skin name is stored.
        /// </summary>
        const string SelectedSkinEntry = "Concept.Utils.Wpf.ConceptStyle.SelectedSkin";
        public static void ApplySkin(string name)
        {
            ConceptSkin skin = FindSkin(name);
            if (skin != null)
                ApplySkin(skin);
            else
                throw new NotSupportedException(string.Format("The skin \"{0}\" does not exist in the dictionary", name));
        }

        /// <summary>
        /// Skin whose dictionaries this class last merged into the application. It is null until
        /// the first ApplySkin in the process, even when a name is persisted.
        /// </summary>
        private static ConceptSkin _lastSkin = null;

        /// <summary>
        /// The reference comparison with _lastSkin makes reapplying the current skin a no-op. Old
        /// dictionaries are removed before the new ones are appended, so the new set sits at the
        /// end of MergedDictionaries, where WPF lookup gives it precedence. The name is persisted
        /// and the event raised only after EndInit. _lastSkin is updated last, so handlers still
        /// see the previous skin there.
        /// </summary>
        public static void ApplySkin(ConceptSkin skin)
        {
            if (_lastSkin != skin)
            {
                try
                {
                    if (!DebugMode)
                        Application.Current.Resources.BeginInit();
                    if (_lastSkin != null)
                        RemoveApplicationDictionaries(_lastSkin.Dictionaries);
                    AddApplicationDictionaries(skin.Dictionaries);
                }
                finally
                {
                    if (!DebugMode)
                        Application.Current.Resources.EndInit();
                }
                SelectedSkinName = skin.Name;
                OnConceptSkinChanged(new ConceptSkinArgs(_lastSkin, skin));
                _lastSkin = skin;
            }
        }

        /// <summary>
        /// Scopes a skin to one element, clearing every merged dictionary already on that element
        /// first. The persisted selection, _lastSkin and ConceptSkinChanged are left untouched.
        /// </summary>
        public static void ApplySkin(string name, FrameworkElement element)
        {
            ConceptSkin skin = FindSkin(name);
            if (skin != null)
            {
                element.Resources.MergedDictionaries.Clear();
                foreach (var skinDictionary in skin.Dictionaries)
                {
                    element.Resources.MergedDictionaries.Add(skinDictionary);
                }
            }
            else
                throw new NotSupportedException(string.Format("The skin \"{0}\" does not exist in the dictionary", name));
        }

        /// <summary>
        /// Reads through to the preferences on each access and returns an empty string when nothing
        /// is stored. Only ApplySkin writes it.
        /// </summary>
        public static string SelectedSkinName
        {
            get
            {
                return UserPreference.UserOptions.ReadString(SelectedSkinEntry, string.Empty);
            }
            private set
            {
                UserPreference.UserOptions.WriteString(SelectedSkinEntry, value);
            }
        }

        /// <summary>
        /// Null when the persisted name is empty or matches no registered skin.
        /// </summary>
        public static ConceptSkin SelectedSkin
        {
            get { return FindSkin(SelectedSkinName); }
        }

        /// <summary>
        /// Affects skins only: colors are not unregistered, and dictionaries already merged stay in
        /// place.
        /// </summary>
        public static void UnregisterSkinAssembly(Assembly assembly)
        {
            foreach (var skin in _skins)
                skin.UnregisterAssembly(assembly);
        }

        private static bool ContainsSkin(string name)
        {
            return FindSkin(name) != null;
        }
        private static ConceptSkin FindSkin(string name)
        {
            // Names match by ordinal, case-sensitive string equality, and the first match wins.
            return _skins.FirstOrDefault(skin => skin.Name == name);
        }

        #endregion

        #region ConceptSkinColor Settings

        public static event EventHandler<ConceptSkinColorArgs> ConceptSkinColorChanged;

        private static void OnConceptSkinColorChanged(ConceptSkinColorArgs e)
        {
            if (ConceptSkinColorChanged != null)
            {
                ConceptSkinColorChanged(null, e);
            }
        }

        /// <summary>
        /// Color registry, kept under the same rules as _skins.
        /// </summary>
        private static readonly List<ConceptSkinColor> _skinColors = new List<ConceptSkinColor>();
        public static IEnumerable<ConceptSkinColor> SkinColors { get { return _skinColors; } }
        /// <summary>
        /// Mirrors AddSkin: a duplicate name throws NotSupportedException. The color is applied
        /// when it is the persisted one, or the first one registered with nothing persisted.
        /// </summary>
        public static void AddSkinColor(string name, Color representativeColor)
        {
            if (!ContainsSkinColor(name))
            {
                _skinColors.Add(new ConceptSkinColor(name, representativeColor));
                if (name == SelectedSkinColorName || (SelectedSkinColorName == string.Empty && _skinColors.Count == 1))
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

        private static ConceptSkinColor _lastSkinColor = null;

        /// <summary>
        /// Same sequence as ApplySkin(ConceptSkin): no-op on the same instance, then remove old,
        /// append new, persist, raise the event, and update _lastSkinColor last.
        /// </summary>
        public static void ApplySkinColor(ConceptSkinColor skinColor)
        {
            if (_lastSkinColor != skinColor)
            {
                try
                {
                    if (!DebugMode)
                        Application.Current.Resources.BeginInit();
                    if (_lastSkinColor != null)
                        RemoveApplicationDictionaries(_lastSkinColor.Dictionaries);
                    AddApplicationDictionaries(skinColor.Dictionaries);
                }
                finally
                {
                    if (!DebugMode)
                        Application.Current.Resources.EndInit();
                }
                SelectedSkinColorName = skinColor.Name;
                OnConceptSkinColorChanged(new ConceptSkinColorArgs(_lastSkinColor, skinColor));
                _lastSkinColor = skinColor;
            }
        }

        /// <summary>
        /// Replaces all merged dictionaries of the element with the color's dictionaries. It does
        /// not touch the persisted selection or raise ConceptSkinColorChanged.
        /// </summary>
        public static void ApplySkinColor(string name, FrameworkElement element)
        {
            ConceptSkinColor skinColor = FindSkinColor(name);
            if (skinColor != null)
            {
                try
                {
                    if (!DebugMode)
                        Application.Current.Resources.BeginInit();
                    element.Resources.MergedDictionaries.Clear();
                    foreach (var skinColorDictionary in skinColor.Dictionaries)
                    {
                        element.Resources.MergedDictionaries.Add(skinColorDictionary);
                    }
                }
                finally
                {
                    if (!DebugMode)
                        Application.Current.Resources.EndInit();
                }
            }
            else
                throw new NotSupportedException(string.Format("The skin color \"{0}\" does not exist in the dictionary", name));
        }

        const string SelectedSkinColorEntry = "Concept.Utils.Wpf.ConceptStyle.SelectedSkinColor";
        public static string SelectedSkinColorName
        {
            get
            {
                return UserPreference.UserOptions.ReadString(SelectedSkinColorEntry, string.Empty);
            }
            private set
            {
                UserPreference.UserOptions.WriteString(SelectedSkinColorEntry, value);
            }
        }

        /// <summary>
        /// Null when the stored name is empty or matches no registered color.
        /// </summary>
        public static ConceptSkinColor SelectedSkinColor
        {
            get { return FindSkinColor(SelectedSkinColorName); }
        }

        private static bool ContainsSkinColor(string name)
        {
            return FindSkinColor(name) != null;
        }

        private static ConceptSkinColor FindSkinColor(string name)
        {
            return _skinColors.FirstOrDefault(skinColor => skinColor.Name == name);
        }

        #endregion

        #region Tools

        private static void RemoveApplicationDictionaries(IEnumerable<ResourceDictionary> dictionaries)
        {
            foreach (var dictionary in dictionaries)
            {
                RemoveApplicationDictionary(dictionary);
            }
        }

        private static void AddApplicationDictionaries(IEnumerable<ResourceDictionary> dictionaries)
        {
            foreach (var dictionary in dictionaries)
            {
                AddApplicationDictionary(dictionary);
            }
        }

        /// <summary>
        /// Appending places the dictionary after the existing merged ones, so its keys override
        /// theirs on lookup.
        /// </summary>
        private static void AddApplicationDictionary(ResourceDictionary dictionary)
        {
            // Add new dictionary
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }

        private static void RemoveApplicationDictionary(ResourceDictionary dictionary)
        {
            // Removes one matching instance; a dictionary not in the collection is ignored.
            Application.Current.Resources.MergedDictionaries.Remove(dictionary);
        }

        #endregion

        #endregion
    }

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
            // NewVSkinColor holds the newly applied color; OldSkinColor is null on the first
            // application.
            NewVSkinColor = newSkinColor;
        }

        public ConceptSkinColor OldSkinColor { get; private set; }
        public ConceptSkinColor NewVSkinColor { get; private set; }
    }
}
