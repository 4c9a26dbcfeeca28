/*
 * Evaluates a WPF property path against any object at run time by binding a dependency property of
 * this element to that object and reading the value back.
 */
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    public class BindingEvaluator : FrameworkElement
    {
        public static readonly DependencyProperty EvaluatorProperty =
            DependencyProperty.Register("Evaluator", typeof(object), typeof(BindingEvaluator),
                                        new PropertyMetadata(null));
        private readonly string _propertyPath;

        public BindingEvaluator(string propertyPath)
        {
            _propertyPath = propertyPath;
        }

        public object Eval(object source)
        {
            // Clearing first detaches the previous binding, so each call reads only from the new
            // source.
            ClearValue(EvaluatorProperty);
            var b = new Binding(_propertyPath) { Mode = BindingMode.OneWay, Source = source };
            SetBinding(EvaluatorProperty, b);
            return GetValue(EvaluatorProperty);
        }
    }
}
