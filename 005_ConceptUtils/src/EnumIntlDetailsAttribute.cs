/*
 * Marks a field with an intl id and default text, both passed unchanged to BaseEnumTextAttribute.
 */
using System;

namespace Concept.Utils
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public class EnumIntlDetailsAttribute : BaseEnumTextAttribute
    {
        public EnumIntlDetailsAttribute(string intlId, string defaultText)
            : base(intlId, defaultText)
        { }
    }
}
