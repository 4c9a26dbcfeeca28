using System;

namespace Concept.Utils
{
    /// <summary>
    /// AttributeTargets.Enum here is overridden by the Field usage on both subclasses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, Inherited = true)]
    public abstract class BaseEnumTextAttribute : Attribute
    {
        /// <summary>
        /// Built once per attribute instance and returned as-is by Name.
        /// </summary>
        private IntlText _intlText;

        public BaseEnumTextAttribute(String intlId, String defaultText)
        {
            _intlText = new IntlText(intlId, defaultText);
        }

        /// <summary>
        /// Gets the <see cref="IntlText"/> of this attribute.
        /// </summary>
        /// <value>The <see cref="IntlText"/> of this attribute.</value>
        public IntlText Name { get { return _intlText; } }
    }

    /// <summary>
    /// Enum attribute for only one detail description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public class EnumIntlDetailsAttribute : BaseEnumTextAttribute
    {
        /// <summary>
        /// Detail text for an enum field, kept apart from its display name.
        /// </summary>
        public EnumIntlDetailsAttribute(String intlId, String defaultText)
            : base(intlId, defaultText) { }
    }

    /// <summary>
    /// Enum attribute for only one name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public class EnumIntlNameAttribute : BaseEnumTextAttribute
    {
        public EnumIntlNameAttribute(String intlId, String defaultText)
            : base(intlId, defaultText) { }
    }
}
