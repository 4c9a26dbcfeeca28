/*
 * Event data pairing a current string and a new string with a settable Ok flag.
 */
using System;
using System.Windows;

namespace Concept.Utils.Wpf
{
  public class StringArrayEditorTestEventArgs : EventArgs
  {
    public string CurrentValue { get; set; }
    public string NewValue { get; set; }
    public bool Ok { get; set; }
  }  
}
