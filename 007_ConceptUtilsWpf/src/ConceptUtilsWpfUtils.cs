/*
 * Static helpers for a WPF application. They build pack URIs to resources embedded in an assembly
 * and load images from them, query touch hardware through GetSystemMetrics, and post or flush work
 * on the application's Dispatcher. They also create, clone and validate data bindings and open
 * Explorer on a path. The static constructor calls ConceptLicenseNotifier.CheckApplicationStartUp
 * and sets AreTouchFunctionalitiesEnabled to true before any member is first used. Every image and
 * resource-stream helper builds its address through GetUri, so all lookups share one pack URI
 * format.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Holds no instance state; the only mutable static data are AreTouchFunctionalitiesEnabled and
    /// the lazily created OpenInExplorer command.
    /// </summary>
    public static class ConceptUtilsWpfUtils
    {

        /// <summary>
        /// Win32 metric query used only by MaximumSimultaneousTouch to read the digitizer flags and
        /// the touch count.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        public const String XamlFileExtension = ".xaml";
        public const String BamlFileExtension = ".baml";

        /// <summary>
        /// Underscore that WPF access-text treats as the marker for the following character's
        /// access key.
        /// </summary>
        public const String WpfUnderlineMark = "_";

        /// <summary>
        /// Metric indexes for GetSystemMetrics and bit flags tested against the value returned for
        /// SM_DIGITIZER.
        /// </summary>
        private const int SM_DIGITIZER = 94;
        private const int SM_MAXIMUMTOUCHES = 95;
        private const int NID_READY = 128;
        private const int NID_MULTI_INPUT = 64;

        /// <summary>
        /// One shared no-op action, so Refresh does not allocate a new delegate on every call.
        /// </summary>
        private static Action EmptyDelegate = new Action(delegate () { });

        /// <summary>
        /// Runs once, before the first access to any static member of this class, so the startup
        /// check below happens before any helper is used.
        /// </summary>
        static ConceptUtilsWpfUtils()
        {
            ConceptLicenseNotifier.CheckApplicationStartUp();

            // Touch features start enabled; callers may turn them off through the public setter at
            // any time.
            AreTouchFunctionalitiesEnabled = true;
        }

        /// <summary>
        /// Reads the first EnumImageAttribute on an enum field, inherited ones included, and
        /// returns its image, or null when the field carries none.
        /// </summary>
        public static ImageSource GetEnumAttributeImage(FieldInfo field)
        {
            Object[] attrs = field.GetCustomAttributes(typeof(EnumImageAttribute), true);
            if (attrs.Length > 0)
            {
                return ((EnumImageAttribute)attrs[0]).GetImage();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only an IOException is caught: it is logged through ConceptUtilsUtils.WriteDiagnostic
        /// and null is returned, while any other exception from building the URI or the bitmap
        /// reaches the caller.
        /// </summary>
        public static BitmapImage GetImage(this ImageAttribute imageAttr)
        {
            BitmapImage image = null;
            try
            {
                image = new BitmapImage(GetUri(imageAttr.AssemblyType, imageAttr.Name));
            }
            catch (IOException e)
            {
                ConceptUtilsUtils.WriteDiagnostic(e.Message);
            }
            return image;
        }

        /// <summary>
        /// Uses the short name of the assembly that defines the given type, not the calling
        /// assembly, so resources are resolved where that type lives.
        /// </summary>
        public static Uri GetUri(Type type, String path, bool absolute = true)
        {
            if (absolute)
            {
                return new Uri(String.Format("pack://application:,,,/{0};component/{1}", type.Assembly.GetName().Name, path), UriKind.Absolute);
            }
            else
            {
                return new Uri(String.Format("/{0};component/{1}", type.Assembly.GetName().Name, path), UriKind.Relative);
            }
        }

        /// <summary>
        /// Returns the Stream of the resource found by Application.GetResourceStream; the caller
        /// owns that stream and should dispose of it.
        /// </summary>
        public static Stream GetWpfRessourceStream(Type type, String path, bool absolute = true)
        {
            return Application.GetResourceStream(GetUri(type, path, absolute)).Stream;
        }

        public static ImageSource GetImage(Type assemblyType, String path)
        {
            return new BitmapImage(GetUri(assemblyType, path));
        }

        /// <summary>
        /// Extension form that resolves the path against the assembly of the item's runtime type,
        /// so a derived type in another assembly looks there instead.
        /// </summary>
        public static ImageSource GetImage(this Object item, String path)
        {
            return new BitmapImage(GetUri(item.GetType(), path));
        }

        /// <summary>
        /// Returns true if at least two simultaneous touches are available
        /// </summary>
        public static bool IsMultiTouchEnable { get { return MaximumSimultaneousTouch > 1; } }
        /// <summary>
        /// Returns maximum number of simultaneous touches (0 or 1 if not a Multitouch computer)
        /// </summary>
        public static int MaximumSimultaneousTouch
        {
            get
            {
                // Both flag bits must be set: ANDing with 64 + 128 = 192 must give exactly 192,
                // otherwise the count is not read and 0 is returned.
                if ((GetSystemMetrics(SM_DIGITIZER) & (NID_MULTI_INPUT + NID_READY)) == NID_MULTI_INPUT + NID_READY)
                    return GetSystemMetrics(SM_MAXIMUMTOUCHES);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Plain switch with no effect inside this class; it is set to true by the static
        /// constructor.
        /// </summary>
        public static bool AreTouchFunctionalitiesEnabled { get; set; }



        /// <summary>
        /// Shorthand that queues the action at Normal priority.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Queues the action asynchronously on the application's Dispatcher and returns at once;
        /// when no Application exists the action is silently dropped.
        /// </summary>
        public static void BeginInvoke(DispatcherPriority dispatcherPriority, Action action)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(dispatcherPriority, action);
            }
        }

        /// <summary>
        /// Synchronously invokes an empty delegate at Render priority, so the call returns only
        /// after the Dispatcher has processed queued work of Render or higher priority, which
        /// includes pending layout and rendering.
        /// </summary>
        public static void ForceUiUpdate()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((System.Action)delegate () { }, System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        #region MainWindow
        /// <summary>
        /// Reads and writes Application.Current.MainWindow directly, so it requires a running
        /// Application.
        /// </summary>
        public static Window MainWindow { get { return Application.Current.MainWindow; } set { Application.Current.MainWindow = value; } }

        /// <summary>
        /// Passes the two flags to the ControlBox attached properties of the window.
        /// </summary>
        public static void WindowSetControlBoxes(Window window, bool minimzeBox, bool maximizeBox)
        {
            ControlBox.SetHasMinimizeButton(window, minimzeBox);
            ControlBox.SetHasMaximizeButton(window, maximizeBox);
        }

        /// <summary>
        /// Builds a TwoWay binding from the source's property path to the target's dependency
        /// property, applies it, and returns it so the caller can keep or inspect it.
        /// </summary>
        public static Binding Bind(Object sourceObject, String path, FrameworkElement targetObject, DependencyProperty property)
        {
            Binding binding = new Binding();
            binding.Source = sourceObject;
            binding.Path = new PropertyPath(path);
            binding.Mode = BindingMode.TwoWay;
            targetObject.SetBinding(property, binding);
            return binding;
        }

        /// <summary>
        /// Walks the element and then its visual descendants depth first, running the
        /// ValidationRules of every data-bound local value against the current property value, and
        /// stops at the first failure. Elements that are not in the visual tree below this one are
        /// never visited.
        /// </summary>
        public static bool AreBindingValidationsValid(DependencyObject dependencyObject)
        {
            bool isValid = true;
            //Get all the properties that have been set (i.e. different from default value)
            LocalValueEnumerator enumerator = dependencyObject.GetLocalValueEnumerator();
            // The enumerator yields only properties with a local value, so bindings applied
            // through styles or templates without a local value are not checked.
            while (enumerator.MoveNext())
            {
                LocalValueEntry entry = enumerator.Current;
                //We are only interested in databound property and their ValidationRules
                if (BindingOperations.IsDataBound(dependencyObject, entry.Property))
                {
                    // A property may hold a Binding or a MultiBinding. GetBinding returns null for
                    // the multi case, which is then looked up instead; a property with neither
                    // counts as valid.
                    Binding binding = BindingOperations.GetBinding(dependencyObject, entry.Property);
                    if (binding != null)
                    {
                        isValid = AreValidationRulesValid(dependencyObject, entry, binding.ValidationRules);
                    }
                    else
                    {
                        MultiBinding multiBinding = BindingOperations.GetMultiBinding(dependencyObject, entry.Property);
                        isValid = multiBinding == null || AreValidationRulesValid(dependencyObject, entry, multiBinding.ValidationRules);
                    }

                    //Shortcut to prevent validating every binding endlessly
                    if (!isValid)
                    {
                        // Returns as soon as one element fails, so later siblings and children are
                        // not marked invalid.
                        return isValid;
                    }
                }
            }

            //Now if this DependencyObject is a Panel (or ItemsControl ?), we must scan its children recursively
            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                // Recurses into each visual child; a false from any subtree ends the whole walk.
                isValid = AreBindingValidationsValid(VisualTreeHelper.GetChild(dependencyObject, i));
                //Shortcut to prevent validating every binding endlessly
                if (!isValid)
                {
                    return isValid;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Runs every rule, even after one fails, so each failed rule adds its own ValidationError
        /// to the binding expression. Validate is called with a null culture.
        /// </summary>
        private static bool AreValidationRulesValid(DependencyObject dependencyObject, LocalValueEntry entry, IEnumerable<ValidationRule> validationRules)
        {
            bool isValid = true;
            //Get the rules
            foreach (ValidationRule rule in validationRules)
            {
                //Validation rule has been ran using the actual value of the property
                ValidationResult result = rule.Validate(dependencyObject.GetValue(entry.Property), null);
                // Marking the expression invalid makes WPF show its error template on the element,
                // as a failed update from the target would.
                if (!result.IsValid)
                {
                    BindingExpression expression = BindingOperations.GetBindingExpression(dependencyObject, entry.Property);
                    if (expression != null)
                    {
                        Validation.MarkInvalid(expression, new ValidationError(rule, expression, result.ErrorContent, null));
                    }
                    else
                    {
                        MultiBindingExpression multiExpression = BindingOperations.GetMultiBindingExpression(dependencyObject, entry.Property);
                        if (multiExpression != null)
                        {
                            Validation.MarkInvalid(multiExpression, new ValidationError(rule, multiExpression, result.ErrorContent, null));
                        }
                    }
                    // The result turns false once and never back, so one failing rule is enough to
                    // fail the property.
                    isValid = false;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Copies the settings of a Binding into a new one; the converter, validation rules and
        /// source objects are the same instances, not copies.
        /// </summary>
        public static Binding CloneBinding(Binding originalBinding)
        {
            Binding clone = new Binding
            {
                Path = originalBinding.Path,
                XPath = originalBinding.XPath,
                Mode = originalBinding.Mode,
                Converter = originalBinding.Converter,
                ConverterCulture = originalBinding.ConverterCulture,
                ConverterParameter = originalBinding.ConverterParameter,
                FallbackValue = originalBinding.FallbackValue,
                TargetNullValue = originalBinding.TargetNullValue,
                NotifyOnSourceUpdated = originalBinding.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = originalBinding.NotifyOnTargetUpdated,
                NotifyOnValidationError = originalBinding.NotifyOnValidationError,
                UpdateSourceExceptionFilter = originalBinding.UpdateSourceExceptionFilter,
                UpdateSourceTrigger = originalBinding.UpdateSourceTrigger,
                ValidatesOnDataErrors = originalBinding.ValidatesOnDataErrors,
                ValidatesOnExceptions = originalBinding.ValidatesOnExceptions,
                BindingGroupName = originalBinding.BindingGroupName,
                BindsDirectlyToSource = originalBinding.BindsDirectlyToSource,
                AsyncState = originalBinding.AsyncState,
                IsAsync = originalBinding.IsAsync,
                StringFormat = originalBinding.StringFormat
            };
            // Only non-null source settings are copied, because WPF lets a Binding use only one of
            // Source, RelativeSource and ElementName and throws if a second one is set.
            if (originalBinding.Source != null) { clone.Source = originalBinding.Source; }
            if (originalBinding.RelativeSource != null) { clone.RelativeSource = originalBinding.RelativeSource; }
            if (originalBinding.ElementName != null) { clone.ElementName = originalBinding.ElementName; }
            // The ValidationRules collection has no setter, so the rules are added one by one.
            foreach (ValidationRule rule in originalBinding.ValidationRules)
            {
                clone.ValidationRules.Add(rule);
            }
            return clone;
        }

        /// <summary>
        /// Same as CloneBinding but for a MultiBinding; the child bindings and rules are the
        /// original instances, added to the clone's collections.
        /// </summary>
        public static MultiBinding CloneMultiBinding(MultiBinding originalBinding)
        {
            MultiBinding clone = new MultiBinding
            {
                Mode = originalBinding.Mode,
                Converter = originalBinding.Converter,
                ConverterCulture = originalBinding.ConverterCulture,
                ConverterParameter = originalBinding.ConverterParameter,
                FallbackValue = originalBinding.FallbackValue,
                TargetNullValue = originalBinding.TargetNullValue,
                NotifyOnSourceUpdated = originalBinding.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = originalBinding.NotifyOnTargetUpdated,
                NotifyOnValidationError = originalBinding.NotifyOnValidationError,
                UpdateSourceExceptionFilter = originalBinding.UpdateSourceExceptionFilter,
                UpdateSourceTrigger = originalBinding.UpdateSourceTrigger,
                ValidatesOnDataErrors = originalBinding.ValidatesOnDataErrors,
                ValidatesOnExceptions = originalBinding.ValidatesOnExceptions,
                BindingGroupName = originalBinding.BindingGroupName,
                StringFormat = originalBinding.StringFormat

            };
            foreach (BindingBase binding in originalBinding.Bindings)
            {
                clone.Bindings.Add(binding);
            }
            foreach (ValidationRule rule in originalBinding.ValidationRules)
            {
                clone.ValidationRules.Add(rule);
            }
            return clone;
        }
        #endregion

        /// <summary>
        /// Passes the exception to ConceptUtilsUtils.LogException.
        /// </summary>
        public static void LogException(Exception e)
        {
            ConceptUtilsUtils.LogException(e);
        }

        /// <summary>
        /// Synchronously runs an empty action at Render priority on the element's own Dispatcher,
        /// so pending layout and rendering work of that Dispatcher is processed before the call
        /// returns.
        /// </summary>
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        #region Utils
        /// <summary>
        /// Climbs the logical tree through Parent while it is a FrameworkElement and returns the
        /// last one reached; a null element gives null, and a parent of another type ends the walk.
        /// </summary>
        public static FrameworkElement GetRoot(this FrameworkElement element)
        {
            if (element != null)
            {
                FrameworkElement root = element;
                while (root.Parent is FrameworkElement)
                {
                    root = root.Parent as FrameworkElement;
                }
                return root;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a new DependencyObject on each read, only to query the designer's IsInDesignMode
        /// value.
        /// </summary>
        public static bool IsDesignTime
        {
            get
            {
                DependencyObject dependencyObject = new DependencyObject();
                return DesignerProperties.GetIsInDesignMode(dependencyObject);
            }
        }
        #endregion


        /// <summary>
        /// Clears the logical focus inside the element's focus scope and then the keyboard focus,
        /// so no element keeps either kind of focus.
        /// </summary>
        public static void LooseFocus(DependencyObject dependencyObject)
        {
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(dependencyObject), null);
            Keyboard.ClearFocus();
        }

        #region File dialogs

        /// <summary>
        /// RestoreDirectory makes the dialog restore the process's current directory after it
        /// closes.
        /// </summary>
        public static OpenFileDialog GetNewOpenFileDialog()
        {
            return new OpenFileDialog() { RestoreDirectory = true };
        }

        public static SaveFileDialog GetNewSaveFileDialog()
        {
            return new SaveFileDialog() { RestoreDirectory = true };
        }
        #endregion

        #region OpenInExplorer

        /// <summary>
        /// Created on first read of CommandOpenInExplorer and reused afterwards, so its handlers
        /// are attached only once.
        /// </summary>
        static WpfCommand _commandOpenInExplorer;
        public static WpfCommand CommandOpenInExplorer
        {
            get
            {
                if (_commandOpenInExplorer == null)
                {
                    _commandOpenInExplorer = new WpfCommand();
                    // The executed value is cast with as, so a non-string value reaches
                    // OpenInExplorer as null and does nothing.
                    _commandOpenInExplorer.Executed += (sender, e) => { OpenInExplorer(e.Value as String); };
                    // The command is enabled only while the parameter names an existing file or
                    // directory.
                    _commandOpenInExplorer.CanExecuteChecking += (sender, e) => { e.CanExecute = File.Exists(e.Parameter as String) || Directory.Exists(e.Parameter as String); };
                }
                return _commandOpenInExplorer;
            }
        }

        /// <summary>
        /// Opens Explorer on an existing path; a null or missing path does nothing, and any
        /// exception is caught and shown to the user as a localized error.
        /// </summary>
        public static void OpenInExplorer(String location)
        {
            try
            {
                if (location != null)
                {
                    if (File.Exists(location))
                    {
                        // For a file, Explorer opens its folder with the file selected; the path
                        // is quoted so spaces survive.
                        Process.Start("explorer.exe", "/select,\"" + location + "\"");
                    }
                    if (Directory.Exists(location))
                    {
                        // For a directory, Explorer opens with that directory as the root of its
                        // view.
                        Process.Start("explorer.exe", "/root,\"" + location + "\"");
                    }
                }
            }
            catch
            {
                // The localization key is looked up, and the English text is the fallback format,
                // with the location as its argument.
                ConceptMessage.ShowError(Intl.Format("Concept.Utils.Wpf.ConceptComponentsWpfUtils.OpenInExplorerFailed", "The file \"{0}\" could not be open", location));
            }
        }

        #endregion

        /// <summary>
        /// Passes this library's assembly and the given assembly to
        /// AssemblyUtils.IsAssemblyReferencedBy and returns its answer.
        /// </summary>
        public static bool IsAssemblyUsingConceptUtilsWpf(Assembly assembly)
        {
            return AssemblyUtils.IsAssemblyReferencedBy(typeof(ConceptUtilsWpfUtils).Assembly, assembly);
        }

        /// <summary>
        /// Maps each input mode to its short unit label.
        /// </summary>
        public static String AsString(this TimeSpanInputMode inputMode)
        {
            switch (inputMode)
            {
                case TimeSpanInputMode.Days:
                    return "days";
                case TimeSpanInputMode.Hours:
                    return "h";
                case TimeSpanInputMode.Minutes:
                    return "min";
                case TimeSpanInputMode.Seconds:
                    return "s";
                case TimeSpanInputMode.Milliseconds:
                    return "ms";
                // Values outside the five listed modes give a dash.
                default:
                    return "-";
            }
        }
    }
}
