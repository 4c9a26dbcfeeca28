/*
 * Stores a tree of concept elements in data store nodes and reads it back. The component writes or
 * reads its own base data, then walks its child elements and recurses into each one. The overloads
 * that take no subject pass false to the private WriteTo/ReadFrom helpers. The subject overloads
 * pass true, and each child then gets a subject list narrowed for it. Children flagged
 * NotSerialized or rejected by the subject checks are skipped. A lazily created
 * ConceptComponentNone instance serves as the shared None value, and its display name cannot be
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Concept.Utils;


namespace Concept.Model
{
    /// <summary>
    ///     manage association of Concept element to the DataStore. it is a tree of ConceptElement which could be recursively/hierarchically readed/write from data node (XML node for example)
    /// </summary>
    /// <remarks>
    ///     be careful  ConceptComponent First Element or All elements have to be serializable with a visible value property.
    ///     
    ///     <see cref=" http://www.codeproject.com/Articles/42462/Singleton-implementation"/>  
    ///     <see cref=" http://msdn.microsoft.com/en-us/library/512aeb7t.aspx "/>
    ///     
    /// for the None use we have to put <see cref="None"/> as  specific instance of an <see cref="ConceptComponent"/>
    ///
    ///
    /// ConceptComponent can have a classe autocreated with missing element when reading its data from a node :
    /// <code>
    /// [ConceptAutoCreateDefault(true)]
    /// public class MyMandatoryElement : ConceptPack
    /// {
    ///    //...
    /// }
    ///
    ///</code>
    /// </remarks>
    [ConceptVisible(true)]
    public class ConceptComponent : ConceptContainer
    {
        //------------------------------------------------------------------------
        /// <summary>
        ///     return the specific singleton version of concept component
        /// </summary>
        public static ConceptComponent None
        {
            get
            {
                // The instance is built on first access, and every later call returns that same
                // object, so callers can compare against None by reference.
                if (_none == null)
                {
                    _none = new ConceptComponentNone();
                }
                return _none;
            }
        }

        #region override

        public override void WriteTo(IDataStoreNode node)
        {
            WriteTo(node, false);
        }


        /// <summary>
        /// When HasSubject reports no usable subject, this falls back to the plain overload, so the
        /// write ignores subject filtering.
        /// </summary>
        public override void WriteTo(IDataStoreNode node, IEnumerable<string> subjects)
        {
            if (!ConceptModelUtils.HasSubject(subjects))
            {
                WriteTo(node);
                return;
            }
            // write component with specific subject
            WriteTo(node, true, subjects);
        }

        /// <summary>
        /// The result is a string built by concatenation, not a number. The base value comes first,
        /// then, when recursive, the hash of each view-visible property holding a ConceptElement is
        /// appended in PropertyInfos order. For example, a base of "A" with visible element
        /// properties hashing to "B" and "C" gives "ABC". Null or non-element values add nothing.
        /// </summary>
        public override string GetHashCode(bool recursive, IEnumerable<string> subjects = null)
        {
            string res = base.GetHashCode(recursive, subjects);

            if (recursive)
            {
                foreach (BaseConceptPropertyObjectInfo info in PropertyInfos.OfType<BaseConceptPropertyObjectInfo>())
                {
                    if (!info.IsViewVisible)
                        continue;

                    ConceptElement tmp = info.GetValue(this) as ConceptElement;
                    if (tmp != null)
                    {
                        res += tmp.GetHashCode(recursive, subjects);
                    }
                }
            }
            return res;
        }

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            ReadFrom(node, factories, messageCollector, false);
        }

        /// <summary>
        /// Mirrors the subject write overload: when there is no usable subject, the read runs
        /// unfiltered through the plain overload.
        /// </summary>
        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects)
        {
            if (!ConceptModelUtils.HasSubject(subjects))
            {
                ReadFrom(node, factories, messageCollector);
                return;
            }
            // read component with specific subject
            ReadFrom(node, factories, messageCollector, true, subjects);
        }

        /// <summary>
        /// The base defaults are applied first. Then only value properties that declare a default
        /// are overwritten; the rest keep what the base set.
        /// </summary>
        public override void SetDefaultValues()
        {
            base.SetDefaultValues();
            for (int i = 0; i < PropertyInfos.Count; i++)
            {
                BaseConceptPropertyValueInfo info = PropertyInfos[i] as BaseConceptPropertyValueInfo;
                if (info != null && info.HasDefaultValue)
                {
                    info.SetDefaultValue(this);
                }
            }
        }

        /// <summary>
        /// The base is cleared before the children. Children are cleared from the last index down
        /// to the first, and null slots are skipped.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            for (int i = Count - 1; i >= 0; i--)
            {
                ConceptElement tmp = Items[i];
                if (tmp != null)
                {
                    tmp.Clear();
                }
            }
        }

        /// <summary>
        /// Children are disposed from the last index to the first, and the base is disposed only
        /// after all of them.
        /// </summary>
        public override void Dispose(bool disposeManagedResources)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                ConceptElement tmp = Items[i];
                if (tmp != null)
                {
                    tmp.Dispose(disposeManagedResources);
                }
            }
            base.Dispose(disposeManagedResources);
        }
        #endregion

        #region private method

        void WriteTo(IDataStoreNode node, bool useSubject, IEnumerable<string> subjects = null)
        {
            // The target node is emptied first, so content from an earlier write does not remain
            // next to the new data.
            node.Clear();
            if (useSubject)
            {
                base.WriteTo(node, subjects);
            }
            else
            {
                base.WriteTo(node);
            }
            // write associated element
            foreach (ConceptElement tmp in this)
            {
                if (ConceptModelUtils.HasFlagSet(tmp.Options, ConceptOptions.NotSerialized))
                    continue;

                // Subject filtering applies only when IsSubjectEnabled. A child declaring the
                // empty subject is kept only if HasOneOfSubjects matches. Any other child is kept
                // only if HasDesiredSubjectInMetadata matches.
                if (IsSubjectEnabled && tmp.DeclaredSubjects.Contains("") && !ConceptModelUtils.HasOneOfSubjects(tmp, subjects))
                    continue;
                if (IsSubjectEnabled && !tmp.DeclaredSubjects.Contains("") && !ConceptModelUtils.HasDesiredSubjectInMetadata(tmp, subjects))
                    continue;
                IDataStoreNode child;
                // With NotSpecificNodeNeeded the child writes straight into this component's node.
                // Otherwise it gets a sub-node under its Name.
                if (ConceptModelUtils.HasFlagSet(tmp.Options, ConceptOptions.NotSpecificNodeNeeded))
                {
                    child = node;
                }
                else
                {
                    // The second argument is true here. The read path passes false and then treats
                    // a null result as a missing node.
                    child = node.GetNode(tmp.Name, true);
                }
                if (useSubject)
                {
                    // Each child receives its own subject list from SubjectsForChildren, not the
                    // parent's list unchanged.
                    IEnumerable<string> subjForChild = subjects.SubjectsForChildren(tmp);
                    tmp.WriteTo(child, subjForChild);
                }
                else
                {
                    tmp.WriteTo(child);
                }
            }
        }

        /// <summary>
        /// Follows the same skip and node-selection rules as the write helper, so data lands where
        /// it was written. Unlike the write helper, it does not clear the node.
        /// </summary>
        void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, bool useSubject, IEnumerable<string> subjects = null)
        {
            if (useSubject)
            {
                base.ReadFrom(node, factories, messageCollector, subjects);
            }
            else
            {
                base.ReadFrom(node, factories, messageCollector);
            }
            // read associated element
            foreach (ConceptElement tmp in this)
            {
                if (ConceptModelUtils.HasFlagSet(tmp.Options, ConceptOptions.NotSerialized))
                    continue;

                if (IsSubjectEnabled && tmp.DeclaredSubjects.Contains("") && !ConceptModelUtils.HasOneOfSubjects(tmp, subjects))
                    continue;
                if (IsSubjectEnabled && !tmp.DeclaredSubjects.Contains("") && !ConceptModelUtils.HasDesiredSubjectInMetadata(tmp, subjects))
                    continue;
                IDataStoreNode child;
                if (ConceptModelUtils.HasFlagSet(tmp.Options, ConceptOptions.NotSpecificNodeNeeded))
                {
                    child = node;
                }
                else
                {
                    child = node.GetNode(tmp.Name, false);
                }
                // A null child node only comes from the named lookup. The method records a message
                // if a collector was supplied, resets that child to its defaults, and moves on, so
                // the remaining children are still read.
                if (child == null)
                {
                    if (messageCollector != null)
                    {
                        messageCollector.Add(Intl.Format("Concept.Model.ConceptComponent.ObjectNodeNotFound", "Could not find object {0}. Default value will be use", tmp.Name));
                    }
                    tmp.SetDefaultValues();
                    continue;
                }
                if (useSubject)
                {
                    // Children are read with the same narrowed subject list the write path used
                    // for them.
                    IEnumerable<string> subjForChild = subjects.SubjectsForChildren(tmp);
                    tmp.ReadFrom(child, factories, messageCollector, subjForChild);
                }
                else
                {
                    tmp.ReadFrom(child, factories, messageCollector);
                }
            }
        }

        #endregion

        #region ctor

        //------------------------------------------------------------------------
        
        /// <summary>
        ///      Create new instance of <see cref="ConceptComponent"/>
        /// </summary>
        public ConceptComponent()
        {

        }

        #endregion


        #region private members

        /// <summary>
        /// Backing field for None. It stays null until the getter runs for the first time.
        /// </summary>
        private static ConceptComponent _none = null;

        #endregion

    }



    //---------------------------------------------------------------------
    //
    /// <summary>
    ///     internal class use for None class while None have to be specific as an none component
    /// </summary>
    /// <remarks>
    ///     newContainer is global static...  created at first get instance() call
    /// </remarks>
    [ConceptSmallImage(typeof(ConceptComponentNone), "Images/None16x16.png")]
    [ConceptLargeImage (typeof(ConceptComponentNone),"Images/None32x32.png")]
    internal class ConceptComponentNone : ConceptComponent
    {
        /// <summary>
        /// The name is always the same localized "none" text. Assigning it throws
        /// NotSupportedException, so the shared None instance cannot be renamed.
        /// </summary>
        public override IntlText DisplayName
        {
            get
            {
                return new IntlText("Concept.Model.ConceptComponentNone.Name", "none");
            }
            set
            {
                throw new NotSupportedException("Cannot set DisplayName of a ConceptComponentNone");
            }
        }

    }
}
