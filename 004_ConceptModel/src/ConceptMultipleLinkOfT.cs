/*
 * Gives a typed view over a multiple link. The getters filter the base references to those that
 * are T and silently drop the others. The setter casts each supplied item to ConceptElement, and
 * ItemType reports T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Concept.Utils;


namespace Concept.Model
{
   public class ConceptMultipleLink<T> : ConceptMultipleLink
      where T : class
   {
      public new IEnumerable<T> References
      {
         get { return base.References.OfType<T>(); }
         set
         {
            // Each supplied element is cast individually to ConceptElement.
            base.References = value == null ? null : value.Cast<ConceptElement>();
         }
      }

      public new IEnumerable<T> CheckedReferences
      {
         get { return base.CheckedReferences.OfType<T>(); }
      }

      [Obsolete("Please use the 'References' property instead.")]
      public new IEnumerable<T> ValidReferences
      {
         // Returns the same filtered sequence as References.
         get { return References; }
      }

      public override Type ItemType
      {
         get { return typeof (T); }
      }
   }
}
