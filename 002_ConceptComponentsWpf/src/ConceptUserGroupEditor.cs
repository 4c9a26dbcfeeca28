/*
 * Defines a content control tied to ConceptUserGroup through ConceptViewAttribute, whose look
 * comes from a default style keyed on its own type.
 */
using Concept.Model;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Editeur de modèle d'utilsiateur Concept
    /// </summary>
    [ConceptViewAttribute(typeof(ConceptUserGroup))]
    public class ConceptUserGroupEditor : ContentControl
    {
        #region Contructeur

        static ConceptUserGroupEditor()
        {
            // Makes theme lookup use a style keyed by this type instead of ContentControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptUserGroupEditor), new FrameworkPropertyMetadata(typeof(ConceptUserGroupEditor)));
        }
        #endregion
    }
}
