/*
 * Gathers static WPF helpers: it builds pack URIs to load images and resource streams from a
 * type's assembly, reads touch capability through Win32 system metrics, posts work to the
 * application dispatcher, creates two-way bindings, validates bindings across a visual tree and
 * marks failures, copies Binding and MultiBinding settings, and offers a command that opens paths
 * in Explorer, plus small focus, dialog and label helpers. The static constructor runs a license
 * check and enables AreTouchFunctionalitiesEnabled before any member is used. Validation flows
 * from AreBindingValidationsValid, which walks local values and visual children, into
 * AreValidationRulesValid, which runs each rule and records errors on the binding expression.
 */
namespace Concept.Utils.Wpf {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    public static class ConceptUtilsWpfUtils {
        public const string XamlFileExtension = ".xaml";
        public const string BamlFileExtension = ".baml";
        public const string WpfUnderlineMark = "_";

        /// <summary>
        /// Runs when the class is first touched, so the license check precedes any helper call, and
        /// touch features stay enabled until a caller sets the property to false.
        /// </summary>
        static ConceptUtilsWpfUtils() {
            ConceptLicenseNotifier.CheckApplicationStartUp();
            AreTouchFunctionalitiesEnabled = true;
        }
        #region Image
        /// <summary>
        /// Takes the first EnumImageAttribute on the field, inherited ones included, and loads it
        /// through GetImage; a field without one yields null.
        /// </summary>
        public static ImageSource GetEnumAttributeImage(FieldInfo field) {
            object[] attributes = field.GetCustomAttributes(typeof(EnumImageAttribute), true);
            if (attributes.Length > 0)
                return GetImage((ImageAttribute) attributes[0]);
            return null;
        }
        /// <summary>
        /// Builds an absolute pack URI from AssemblyType and Name; an IOException from the
        /// BitmapImage constructor is written to diagnostics and null is returned instead.
        /// </summary>
        public static BitmapImage GetImage(this ImageAttribute imageAttr) {
            BitmapImage bmp = null;
            try {
                bmp = new BitmapImage(GetUri(imageAttr.AssemblyType, imageAttr.Name));
            }
            catch (System.IO.IOException e) {
                ConceptUtilsUtils.WriteDiagnostic(e.Message);
            }
            return bmp;
        }
        public static Uri GetUri(Type type, string path, bool absolute = true) {
            if (absolute)
                return new Uri(string.Format("pack://application:,,,/{0};component/{1}", type.Assembly.GetName().Name, path), UriKind.Absolute);
            return new Uri(string.Format("/{0};component/{1}", type.Assembly.GetName().Name, path), UriKind.Relative);
        }
        /// <summary>
        /// Resolves the same URI as GetUri through the application's resource lookup and hands back
        /// its stream.
        /// </summary>
        public static System.IO.Stream GetWpfRessourceStream(Type type, string path, bool absolute = true) {
            return Application.GetResourceStream(GetUri(type, path, absolute)).Stream;
        }
        /// <summary>
        /// Unlike the ImageAttribute overload, no IOException is caught here.
        /// </summary>
        public static ImageSource GetImage(Type assemblyType, string path) {
            return new BitmapImage(GetUri(assemblyType, path));
        }
        /// <summary>
        /// Uses the runtime type of item, so the resource is looked up in the assembly that defines
        /// the item's concrete class, not in the caller's assembly.
        /// </summary>
        public static ImageSource GetImage(this object item, string path) {
            return new BitmapImage(GetUri(item.GetType(), path));
        }
        #endregion

        #region MultiTouch
        /// <summary>
        /// Windows system-metric indices and digitizer flag bits passed to GetSystemMetrics below.
        /// </summary>
        private const int SM_DIGITIZER = 0x0000005e;
        private const int SM_MAXIMUMTOUCHES = 0x0000005f;
        private const int NID_READY = 0x00000080;
        private const int NID_MULTI_INPUT = 0x00000040;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// True only when the digitizer reports more than one simultaneous touch point;
        /// single-touch or no digitizer gives false.
        /// </summary>
        public static bool IsMultiTouchEnable {
            get {
                return (MaximumSimultaneousTouch > 1);
            }
        }
        public static int MaximumSimultaneousTouch {
            get {
                // Both flags must be set together: a digitizer value of 0xC0 passes and the touch
                // count is read, while 0x80 alone, ready but not multi-input, returns 0. Each read
                // calls user32 again; nothing is cached.
                const int valueReadyMultiInput = NID_MULTI_INPUT | NID_READY;

                int value = GetSystemMetrics(SM_DIGITIZER);
                if ((value & valueReadyMultiInput) == valueReadyMultiInput)
                    return GetSystemMetrics(SM_MAXIMUMTOUCHES);
                return 0;
            }
        }
        /// <summary>
        /// Only a stored switch; no member in this class reads it.
        /// </summary>
        public static bool AreTouchFunctionalitiesEnabled { get; set; }
        #endregion

        #region WPF Frequient Utilities
        /// <summary>
        /// Posts the action asynchronously at Normal priority and returns without waiting.
        /// </summary>
        public static void BeginInvoke(Action action) {
            BeginInvoke(DispatcherPriority.Normal, action);
        }
        /// <summary>
        /// Without an Application.Current the action is dropped silently instead of being run.
        /// </summary>
        public static void BeginInvoke(DispatcherPriority dispatcherPriority, Action action) {
            if (Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(dispatcherPriority, action);
        }
        /// <summary>
        /// Invoke blocks until an empty action at Render priority has run, so queued dispatcher
        /// work at Render priority or above is processed before the call returns.
        /// </summary>
        public static void ForceUiUpdate() {
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.Render, null);
        }
        /// <summary>
        /// Passes straight through to Application.Current, so it needs a running Application.
        /// </summary>
        public static Window MainWindow {
            get { return Application.Current.MainWindow; }
            set { Application.Current.MainWindow = value; }
        }
        /// <summary>
        /// Sets both ControlBox attached values on the window in one call.
        /// </summary>
        public static void WindowSetControlBoxes(Window window, bool minimzeBox, bool maximizeBox) {
            ControlBox.SetHasMinimizeButton(window, minimzeBox);
            ControlBox.SetHasMaximizeButton(window, maximizeBox);
        }
        /// <summary>
        /// Binds path on sourceObject to property on targetObject in TwoWay mode, applies it
        /// immediately, and returns the binding so the caller can keep or adjust it.
        /// </summary>
        public static Binding Bind(object sourceObject, string path, FrameworkElement targetObject, DependencyProperty property) {
            Binding binding = new Binding();
            binding.Source = sourceObject;
            binding.Path = new PropertyPath(path);
            binding.Mode = BindingMode.TwoWay;
            targetObject.SetBinding(property, binding);
            return binding;
        }
        /// <summary>
        /// Depth-first: checks each locally set, data-bound property of this object, then recurses
        /// into visual children. A property without a Binding falls back to its MultiBinding's
        /// rules, and one with neither counts as valid. Elements reached only through the logical
        /// tree are not visited.
        /// </summary>
        public static bool AreBindingValidationsValid(DependencyObject dependencyObject) {
            bool areValidationRulesValid = true;
            LocalValueEnumerator enumerator = dependencyObject.GetLocalValueEnumerator();

            while (enumerator.MoveNext()) {
                LocalValueEntry localValueEntry = enumerator.Current;
                if (BindingOperations.IsDataBound(dependencyObject, localValueEntry.Property)) {
                    Binding bindingObject = BindingOperations.GetBinding(dependencyObject, localValueEntry.Property);
                    if (bindingObject != null)
                        areValidationRulesValid = AreValidationRulesValid(dependencyObject, localValueEntry, bindingObject.ValidationRules);
                    else {
                        MultiBinding multiBindingObject = BindingOperations.GetMultiBinding(dependencyObject, localValueEntry.Property);
                        areValidationRulesValid = multiBindingObject == null || AreValidationRulesValid(dependencyObject, localValueEntry, multiBindingObject.ValidationRules);
                    }

                    // Stops at the first failing property, so later properties and children are
                    // not checked or marked in this pass.
                    if (!areValidationRulesValid) return areValidationRulesValid;
                }
            }

            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(dependencyObject); i++) {
                DependencyObject childDependencyObject = VisualTreeHelper.GetChild(dependencyObject, i);
                areValidationRulesValid = AreBindingValidationsValid(childDependencyObject);
                if (!areValidationRulesValid) return areValidationRulesValid;
            }

            return areValidationRulesValid;
        }
        /// <summary>
        /// Every rule runs even after one fails, so each failing rule of this property gets its own
        /// ValidationError. Rules see the current target value with a null culture. Errors go on
        /// the BindingExpression, or the MultiBindingExpression when there is none; if neither
        /// exists the result is still false but nothing is marked.
        /// </summary>
        private static bool AreValidationRulesValid(DependencyObject dependencyObject, LocalValueEntry entry, IEnumerable<ValidationRule> validationRules) {
            bool areValidationRulesValid = true;
            foreach (ValidationRule rule in validationRules) {
                ValidationResult validationResult = rule.Validate(dependencyObject.GetValue(entry.Property), null);

                if (!validationResult.IsValid) {
                    BindingExpression expression = BindingOperations.GetBindingExpression(dependencyObject, entry.Property);
                    if (expression != null)
                        Validation.MarkInvalid(expression, new ValidationError(rule, expression, validationResult.ErrorContent, null));
                    else {
                        MultiBindingExpression multiExpression = BindingOperations.GetMultiBindingExpression(dependencyObject, entry.Property);
                        if (multiExpression != null)
                            Validation.MarkInvalid(multiExpression, new ValidationError(rule, multiExpression, validationResult.ErrorContent, null));
                    }
                    areValidationRulesValid = false;
                }
            }

            return areValidationRulesValid;
        }
        /// <summary>
        /// Copies settings into a new Binding. Source, RelativeSource and ElementName are set only
        /// when non-null because WPF lets a Binding have just one source and throws if a second is
        /// assigned. Path, converters and validation rules are the same instances as in the
        /// original.
        /// </summary>
        public static Binding CloneBinding(Binding originalBinding) {
            Binding newBinding = new Binding { Path = originalBinding.Path, XPath = originalBinding.XPath, Mode = originalBinding.Mode, Converter = originalBinding.Converter, ConverterCulture = originalBinding.ConverterCulture, ConverterParameter = originalBinding.ConverterParameter, FallbackValue = originalBinding.FallbackValue, TargetNullValue = originalBinding.TargetNullValue, NotifyOnSourceUpdated = originalBinding.NotifyOnSourceUpdated, NotifyOnTargetUpdated = originalBinding.NotifyOnTargetUpdated, NotifyOnValidationError = originalBinding.NotifyOnValidationError, UpdateSourceExceptionFilter = originalBinding.UpdateSourceExceptionFilter, UpdateSourceTrigger = originalBinding.UpdateSourceTrigger, ValidatesOnDataErrors = originalBinding.ValidatesOnDataErrors, ValidatesOnExceptions = originalBinding.ValidatesOnExceptions, BindingGroupName = originalBinding.BindingGroupName, BindsDirectlyToSource = originalBinding.BindsDirectlyToSource, AsyncState = originalBinding.AsyncState, IsAsync = originalBinding.IsAsync, StringFormat = originalBinding.StringFormat };
            if (originalBinding.Source != null) newBinding.Source = originalBinding.Source;
            if (originalBinding.RelativeSource != null) newBinding.RelativeSource = originalBinding.RelativeSource;
            if (originalBinding.ElementName != null) newBinding.ElementName = originalBinding.ElementName;
            foreach (ValidationRule validationRule in originalBinding.ValidationRules)
                newBinding.ValidationRules.Add(validationRule);
            return newBinding;
        }
        /// <summary>
        /// Child bindings and validation rules are added by reference, so the clone shares them
        /// with the original MultiBinding.
        /// </summary>
        public static MultiBinding CloneMultiBinding(MultiBinding originalBinding) {
            MultiBinding newBinding = new MultiBinding { Mode = originalBinding.Mode, Converter = originalBinding.Converter, ConverterCulture = originalBinding.ConverterCulture, ConverterParameter = originalBinding.ConverterParameter, FallbackValue = originalBinding.FallbackValue, TargetNullValue = originalBinding.TargetNullValue, NotifyOnSourceUpdated = originalBinding.NotifyOnSourceUpdated, NotifyOnTargetUpdated = originalBinding.NotifyOnTargetUpdated, NotifyOnValidationError = originalBinding.NotifyOnValidationError, UpdateSourceExceptionFilter = originalBinding.UpdateSourceExceptionFilter, UpdateSourceTrigger = originalBinding.UpdateSourceTrigger, ValidatesOnDataErrors = originalBinding.ValidatesOnDataErrors, ValidatesOnExceptions = originalBinding.ValidatesOnExceptions, BindingGroupName = originalBinding.BindingGroupName, StringFormat = originalBinding.StringFormat };
            foreach (BindingBase b in originalBinding.Bindings)
                newBinding.Bindings.Add(b);
            foreach (ValidationRule validationRule in originalBinding.ValidationRules)
                newBinding.ValidationRules.Add(validationRule);
            return newBinding;
        }
        #endregion

        #region Extensions
        /// <summary>
        /// Shared no-op delegate, so Refresh does not allocate a new one per call.
        /// </summary>
        static Action EmptyDelegate = delegate { };
        public static void LogException(Exception e) {
            ConceptUtilsUtils.LogException(e);
        }
        /// <summary>
        /// Synchronously runs the empty delegate at Render priority on the element's own
        /// dispatcher, which makes pending layout and render work for that dispatcher finish first.
        /// </summary>
        public static void Refresh(this UIElement uiElement) {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
        /// <summary>
        /// Climbs logical Parent links while the parent is a FrameworkElement and returns the
        /// topmost one; a parent of another type ends the climb there. A null element returns null.
        /// </summary>
        public static FrameworkElement GetRoot(this FrameworkElement element) {
            if (element != null)
                for (FrameworkElement frameworkElement = element; ; frameworkElement = frameworkElement.Parent as FrameworkElement)
                    if ((frameworkElement.Parent as FrameworkElement) == null)
                        return frameworkElement;
            return null;
        }
        /// <summary>
        /// Asks the designer property about a fresh DependencyObject on every read.
        /// </summary>
        public static bool IsDesignTime {
            get {
                return System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject());
            }
        }
        /// <summary>
        /// Clears logical focus within the object's focus scope first, then keyboard focus, so
        /// neither kind of focus stays on the element.
        /// </summary>
        public static void LooseFocus(DependencyObject dependencyObject) {
            DependencyObject parent = FocusManager.GetFocusScope(dependencyObject);
            FocusManager.SetFocusedElement(parent, null);
            Keyboard.ClearFocus();
        }
        #endregion

        #region File Dialog
        /// <summary>
        /// RestoreDirectory makes the dialog put the current directory back after it closes.
        /// </summary>
        public static Microsoft.Win32.OpenFileDialog GetNewOpenFileDialog() {
            var ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.RestoreDirectory = true;
            return ofd;
        }
        public static Microsoft.Win32.SaveFileDialog GetNewSaveFileDialog() {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.RestoreDirectory = true;
            return sfd;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Created on first read of CommandOpenInExplorer and reused afterwards, with its handlers
        /// attached once.
        /// </summary>
        private static WpfCommand _commandOpenInExplorer;
        public static WpfCommand CommandOpenInExplorer {
            get {
                if (_commandOpenInExplorer == null) {
                    _commandOpenInExplorer = new WpfCommand();
                    _commandOpenInExplorer.Executed += (sender, e) => OpenInExplorer(e.Value as string);
                    _commandOpenInExplorer.CanExecuteChecking += (sender, e) => {
                        // A non-string parameter becomes null, which both Exists calls report as
                        // false, so the command is disabled.
                        e.CanExecute = System.IO.File.Exists(e.Parameter as string) ||
                            System.IO.Directory.Exists(e.Parameter as string);
                    };
                }
                return _commandOpenInExplorer;
            }
        }
        /// <summary>
        /// An existing file opens Explorer with that file selected; an existing directory opens
        /// Explorer rooted at it; a path that is neither, or null, does nothing. Any exception,
        /// such as from Process.Start, shows a localized error with the location.
        /// </summary>
        public static void OpenInExplorer(string location) {
            try {
                if (location != null) {
                    if (System.IO.File.Exists(location))
                        System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + location + "\"");
                    if (System.IO.Directory.Exists(location))
                        System.Diagnostics.Process.Start("explorer.exe", "/root,\"" + location + "\"");
                }
            } catch {
                ConceptMessage.ShowError(Intl.Format("Concept.Utils.Wpf.ConceptComponentsWpfUtils.OpenInExplorerFailed", "The file \"{0}\" could not be open", location));
            }
        }
        #endregion

        #region Static Analysis
        /// <summary>
        /// Delegates to AssemblyUtils with this library's assembly and the assembly passed in.
        /// </summary>
        public static bool IsAssemblyUsingConceptUtilsWpf(Assembly assembly) {
            return AssemblyUtils.IsAssemblyReferencedBy(typeof(ConceptUtilsWpfUtils).Assembly, assembly);
        }
        #endregion

        #region TimeSpan
        /// <summary>
        /// Maps each input mode to its short unit label; any value not listed returns "-".
        /// </summary>
        public static string AsString(this TimeSpanInputMode inputMode) {
            switch (inputMode) {
                case TimeSpanInputMode.Days: return "days";
                case TimeSpanInputMode.Hours: return "h";
                case TimeSpanInputMode.Minutes: return "min";
                case TimeSpanInputMode.Seconds: return "s";
                case TimeSpanInputMode.Milliseconds: return "ms";
            }
            return "-";
        }
        #endregion
    }
}
