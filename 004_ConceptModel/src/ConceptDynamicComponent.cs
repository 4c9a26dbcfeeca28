/*
 * Holds at most one element, called the base component, and replaces it whenever a different
 * element is added, raising a "Component" property-changed notification. The generic subclass
 * fixes the accepted type to T, and its type check is what Add consults before replacing. Reading
 * and writing route on a subject list. With no subject the whole component is handled. An
 * empty-string subject, or a subject matched in this component's metadata, also handles it here.
 * Any other subject is forwarded to the held element under the EntryData node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Concept.Utils;

namespace Concept.Model
{
   public abstract class ConceptDynamicComponent : ConceptContainer
   {
      public const string ComponentPropertyName = "Component";

      private bool _isDisposed;

      public abstract Type ItemType { get; }

      /// <summary>
      /// Returns the first item, or null when empty. Setting goes through Add, so assigning
      /// replaces the content and assigning null empties it.
      /// </summary>
      public ConceptElement BaseComponent
      {
         get { return Count > 0 ? Items[0] : null; }
         set { Add(value); }
      }

      public bool IsValid()
      {
         return (BaseComponent != null);
      }

      /// <summary>
      /// Re-adding the instance already held is a no-op. Otherwise the old item is cleared before
      /// the new one is added, so Count never exceeds one. Replacing a held item therefore raises
      /// the notification twice, once from Clear and once here.
      /// </summary>
      public override void Add(ConceptElement item)
      {
         if (item != BaseComponent)
         {
            if (item != null)
            {
               string message = string.Empty;

               if (CanAdd(item, ref message))
               {
                  Clear();
                  base.Add(item);
                  DoPropertyChanged(ComponentPropertyName);
               }
               else
               {
                  // CanAdd runs before Clear, so a rejected element leaves the current component
                  // in place.
                  throw new NotSupportedException(message);
               }
            }
            else
            {
               Clear();
            }
         }
      }

      public override string GetHashCode(bool recursive, IEnumerable<string> subjects = null)
      {
         // The result is Name followed by the held element's string hash, so an empty component
         // yields just Name.
         string result = Name;

         if (BaseComponent != null)
         {
            result += BaseComponent.GetHashCode(recursive, subjects);
         }
			
         return result;
      }

      public override void Clear()
      {
         // Only index 0 is removed, which relies on Add keeping at most one item. An empty
         // component raises no notification.
         if (Count > 0)
         {
            RemoveAt(0);
            DoPropertyChanged(ComponentPropertyName);
         }
      }

      public override void Dispose(bool disposeManagedResources)
      {
         // Cleanup runs once; later calls, and calls with false, do nothing.
         if (!_isDisposed & disposeManagedResources)
         {
            _IsDisposing = true;
            Clear();
            base.Dispose(true);
            _isDisposed = true;
         }
      }

      public bool AcceptOnlyProvided { get; set; }

      public override bool CanAccept(ConceptFactory factory)
      {
         // With AcceptOnlyProvided set, only a ConceptProvidedFactory can qualify. In every case
         // IsA must also hold between the factory's Type and ItemType, and the base checks must
         // pass.
         if (AcceptOnlyProvided && !(factory is ConceptProvidedFactory))
         {
            return false;
         }

         return ConceptUtilsUtils.IsA(factory.Type, ItemType) && base.CanAccept(factory);
      }

      public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
      {
         ReadComponent(node, factories, messageCollector, null);
      }

      public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects)
      {
         if (!ConceptModelUtils.HasSubject(subjects))
         {
            ReadFrom(node, factories, messageCollector);
         }
         else if (subjects.Contains(string.Empty))
         {
            ReadComponent(node, factories, messageCollector, subjects);
         }
         else if (ConceptModelUtils.HasDesiredSubjectInMetadata(this, subjects))
         {
            var childSubjects = ConceptModelUtils.SubjectsForChildren(subjects, this);
            ReadComponent(node, factories, messageCollector, childSubjects);
         }
         else
         {
            // The held element receives the original, unreduced subjects. When there is no element
            // or no EntryData item, a message is reported only if a collector was supplied.
            if (BaseComponent != null && node.HasItem(EntryData))
            {
               BaseComponent.ReadFrom(node.GetNode(EntryData, false), factories, messageCollector, subjects);
            }
            else
            {
               if (messageCollector != null)
               {
                  messageCollector.Add(string.Format("The dynamic component {0} could not read the subject {1}", Name, string.Join(", ", subjects)));
               } 
            }
         }
      }

      private void ReadComponent(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects)
      {
         // A node without a "Name" item is skipped, leaving the current component unchanged.
         if (node.HasItem("Name"))
         {
            CreateObjectFromNode(node, factories, messageCollector, this, subjects);
         }
      }

      public override void WriteTo(IDataStoreNode node)
      {
         WriteComponent(node, null);
      }

      public override void WriteTo(IDataStoreNode node, IEnumerable<string> subjects)
      {
         if (!ConceptModelUtils.HasSubject(subjects))
         {
            WriteTo(node);
         }
         else if (subjects.Contains(string.Empty))
         {
            WriteComponent(node, subjects);
         }
         else if (ConceptModelUtils.HasDesiredSubjectInMetadata(this, subjects))
         {
            IEnumerable<string> childSubjects = ConceptModelUtils.SubjectsForChildren(subjects, this);
            WriteComponent(node, childSubjects);
         }
         else
         {
            if (BaseComponent != null)
            {
               // Unlike reading, the EntryData node is requested with true here.
               BaseComponent.WriteTo(node.GetNode(EntryData, true), subjects);
            }
         }
      }

      private void WriteComponent(IDataStoreNode node, IEnumerable<string> subjects)
      {
         if (BaseComponent != null)
         {
            SaveObjectToNode(BaseComponent, node, subjects);
         }
      }
   }

   [ConceptVisible(true)]
   public class ConceptDynamicComponent<T> : ConceptDynamicComponent
      where T : class
   {
      public override Type ItemType
      {
         get { return typeof (T); }
      }

      public T Component
      {
         get { return BaseComponent as T; }
         set { BaseComponent = value as ConceptElement; }
      }

      public override bool CanAdd(ConceptElement element, ref string message)
      {
         // The check is a runtime type test, so an element deriving from or implementing T passes.
         // A failing element fills message, which Add then throws as NotSupportedException.
         if (element is T)
         {
            return true;
         }

         message = Intl.Format("Concept.Model.TypeMismatch", "Cannot add element of type {0} in {1}", element.GetType().Name, DisplayName);

         return false;
      }
   }
}
