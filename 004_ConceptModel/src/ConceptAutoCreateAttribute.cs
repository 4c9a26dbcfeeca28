/*
 * Defines an attribute for properties only, holding a Name and a MustCreate flag that are set once
 * in its constructors, where any omitted argument defaults to an empty name and a MustCreate value
 * of true.
 */
using System;

namespace Concept.Model
{
    /// <summary>
    /// 自动实例化标记
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConceptAutoCreateAttribute : Attribute
    {
        /// <summary>
        /// Chains to the bool constructor, so Name becomes empty and MustCreate true.
        /// </summary>
        public ConceptAutoCreateAttribute() : this(true) { }

        public ConceptAutoCreateAttribute(bool mustCreate)
        {
            this.Name = string.Empty;
            this.MustCreate = mustCreate;
        }

        /// <summary>
        /// MustCreate defaults to true when only a name is given.
        /// </summary>
        public ConceptAutoCreateAttribute(string name) : this(name, true) { }

        public ConceptAutoCreateAttribute(string name, bool mustCreate)
        {
            this.Name = name;
            this.MustCreate = mustCreate;
        }

        /// <summary>
        /// Empty string unless a name constructor was used; a null argument stays null.
        /// </summary>
        public string Name { get; private set; }

        public bool MustCreate { get; private set; }
    }
}
