/*
 * Provides a templated rights editor whose look comes from its own default style, and which is
 * tagged as the ConceptView for Rights.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
  [ConceptView(typeof (Rights))]
  public class RightEditor : ContentControl
  {
    static RightEditor ()
    {
      DefaultStyleKeyProperty.OverrideMetadata (typeof(RightEditor), new FrameworkPropertyMetadata(typeof(RightEditor)));
    }
  }
}
