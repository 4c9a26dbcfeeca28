/*
 * Defines a content control tied to ConceptUser through ConceptViewAttribute, whose look comes
 * from a default style keyed on its own type.
 */
using Concept.Model;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Editeur d'utilsiateur Concept
    /// </summary>
    [ConceptViewAttribute(typeof(ConceptUser))]
    public class ConceptUserEditor : ContentControl
    {
        #region Contructeur

        static ConceptUserEditor()
        {
            // Makes theme lookup use a style keyed by this type instead of ContentControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptUserEditor), new FrameworkPropertyMetadata(typeof(ConceptUserEditor)));
        }
        #endregion
    }
}
