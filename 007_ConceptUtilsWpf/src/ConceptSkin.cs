/*
 * Describes a selectable skin. Its XAML path is either built from its name or cut out of a pack
 * URI. Running its select command hands the skin to ConceptStyle.ApplySkin.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Concept.Utils.Wpf
{
    public class ConceptSkin: ConceptSkinComponent
    {
        public ConceptSkin(string name)
            : base(name, name)
        {
        }

        public ConceptSkin(string name, string displayName)
            : base(name, displayName)
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads", Justification = "<Pending>")]
        public ConceptSkin(string name, Uri absoluteUri): this(name)
        {
           AssemblyRelativeUri = absoluteUri.ToString().Split(
                new[] {
                    @";component/"
                }, 
                StringSplitOptions.RemoveEmptyEntries)[1];
        }

        protected override void Apply()
        {
            ConceptStyle.ApplySkin(this);
        }
    }
}
