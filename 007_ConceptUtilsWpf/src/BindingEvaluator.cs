/*
 * Reads the value at a property path from any object. It binds a private dependency property to
 * that path on the object and then reads the property back.
 */
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    public class BindingEvaluator : FrameworkElement
    {
        #region PRIVATE MEMBERS

        public static readonly DependencyProperty EvaluatorProperty
            = DependencyProperty.Register("Evaluator", typeof(object), typeof(BindingEvaluator), null);

        private readonly string _propertyPath;

        #endregion // PRIVATE MEMBERS

        #region CONSTRUCTORS

        public BindingEvaluator(string propertyPath)
        {
            _propertyPath = propertyPath;
        }

        #endregion // CONSTRUCTORS

        #region IMPLEMENTATION

        public object Eval(object source)
        {
            // Drops the binding and value left by the previous call, so results never carry over
            // between sources.
            ClearValue(EvaluatorProperty);
            Binding b = new Binding(_propertyPath) { Mode = BindingMode.OneWay, Source = source };
            SetBinding(EvaluatorProperty, b);
            // With Source set, the binding resolves during SetBinding. An unresolvable path leaves
            // the property at its default, which is null.
            return GetValue(EvaluatorProperty);
        }

        #endregion // IMPLEMENTATION
    }
}
