/*
 * Field attribute whose intl id and default text go unchanged to BaseEnumTextAttribute; only its
 * type tells it from EnumIntlDetailsAttribute.
 */
using System;

namespace Concept.Utils
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public class EnumIntlNameAttribute : BaseEnumTextAttribute
    {
        public EnumIntlNameAttribute(string intlId, string defaultText)
            : base(intlId, defaultText)
        { }
    }
}
