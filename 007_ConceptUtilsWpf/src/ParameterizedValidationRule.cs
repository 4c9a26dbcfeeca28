/*
 * Base for validation rules that receive one extra, untyped parameter through SetParameter.
 */
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public abstract class ParameterizedValidationRule : ValidationRule
        {
        #region Methods

        public abstract void SetParameter(object parameter);

        #endregion
    }
}
