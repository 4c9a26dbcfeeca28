using Concept.Utils;
using System;
using System.ComponentModel;

namespace Concept.Model
{
    /// <summary>
    /// Visible attribute hides a property in the composer (i.e. the view).
    /// If applied to a class, it defines default visibility for properties.
    /// </summary>
    /// <remarks>
    /// Alternatively, could use setting of PropertyDescriptor
    /// via IntPtr TypeDescriptionProvider method, but not flexible.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class ConceptVisibleAttribute : Attribute
    {
        /// <summary>
        /// When applied to a class, this sets the default visibility of its properties. A
        /// property-level attribute states its own.
        /// </summary>
        private bool _isVisible;

        public ConceptVisibleAttribute(bool value)
        {
            _isVisible = value;
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            // Settable after construction, unlike ConceptViewVisibleAttribute.
            set { _isVisible = value; }
        }
    }

    /// <summary>
    /// A new and clearer version of the ConceptVisibleAttribute.
    /// To be used for View only.
    /// This new version should work also with the GetProperties() or the Filter extensions
    /// </summary>
    public class ConceptViewVisibleAttribute : Attribute
    {
        /// <summary>
        /// Without AttributeUsage, this applies to any target. Visible is the default.
        /// </summary>
        public ConceptViewVisibleAttribute(bool value = true)
        {
            IsVisible = value;
        }

        public bool IsVisible
        {
            get;
            // Fixed at construction.
            private set;
        }
    }

    /// <summary>
    /// Declares a base class for any concept name attributes.
    /// Prevents the need to write separate accessors for intl and non-intl versions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public abstract class BaseConceptNameAttribute : Attribute
    {
        /// <summary>
        /// Readers take the name through this base without knowing whether it is plain or
        /// internationalized.
        /// </summary>
        public abstract IntlText Name { get; }
    }

    /// <summary>
    /// Provides a name for a concept.  Required for creating a new plugin concept.
    /// </summary>
    /// <seealso cref="ConceptModelUtils.GetAttributeName">GetAttributeName</seealso>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class ConceptNameAttribute : BaseConceptNameAttribute
    {
        public ConceptNameAttribute(string name)
        {
            // Plain text, with no internationalization id.
            _name = new IntlText(name);
        }

        public override IntlText Name
        {
            get
            {
                return _name;
            }
        }

        private IntlText _name;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class IntlConceptNameAttribute : BaseConceptNameAttribute
    {
        public IntlConceptNameAttribute(string intlId, string defaultName)
        {
            // Carries an internationalization id together with the text to fall back on.
            _intlName = new IntlText(intlId, defaultName);
        }

        public override IntlText Name
        {
            get
            {
                return _intlName;
            }
        }

        private IntlText _intlName;
    }


    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public abstract class BaseConceptCategoryAttribute : Attribute
    {
        /// <summary>
        /// Same pattern as the name attribute, applied to categories.
        /// </summary>
        public abstract IntlText Category { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConceptCategoryAttribute : BaseConceptCategoryAttribute
    {
        public ConceptCategoryAttribute(string category)
        {
            _category = new IntlText(category);
        }

        public override IntlText Category
        {
            get
            {
                return _category;
            }
        }

        private IntlText _category;
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class IntlConceptCategoryAttribute : BaseConceptCategoryAttribute
    {
        public IntlConceptCategoryAttribute(string intlId, string defaultCategory)
        {
            _intlCategory = new IntlText(intlId, defaultCategory);
        }

        public override IntlText Category
        {
            get
            {
                return _intlCategory;
            }
        }

        private IntlText _intlCategory;
    }

    /// <summary>
    /// Provides a factory id for the factory of this type. Otherwise the type name is used.
    /// </summary>
    /// <seealso cref="ConceptModelUtils.GetAttributeName">FactoryId</seealso>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConceptFactoryIdAttribute : Attribute
    {
        public ConceptFactoryIdAttribute(string factoryId)
        {
            _factoryId = factoryId;
        }

        public string FactoryId
        {
            get
            {
                return _factoryId;
            }
        }

        private string _factoryId;
    }

    /// <summary>
    /// Declares a base class for any concept details attributes.
    /// Prevents the need to write separate accessors for intl and non-intl versions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public abstract class BaseConceptDetailsAttribute : Attribute
    {
        /// <summary>
        /// Same pattern for details. The plain and Intl variants differ only in how the IntlText is
        /// built.
        /// </summary>
        public abstract IntlText Details { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConceptDetailsAttribute : BaseConceptDetailsAttribute
    {
        public ConceptDetailsAttribute(string details)
        {
            _details = new IntlText(details);
        }

        public override IntlText Details
        {
            get
            {
                return _details;
            }
        }

        private IntlText _details;
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class IntlConceptDetailsAttribute : BaseConceptDetailsAttribute
    {
        public IntlConceptDetailsAttribute(string intlId, string intlDefaultText)
        {
            _intlText = new IntlText(intlId, intlDefaultText);
        }

        public override IntlText Details
        {
            get
            {
                return _intlText;
            }
        }

        private IntlText _intlText;
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConceptSmallImageAttribute : ImageAttribute
    {
        /// <summary>
        /// Both values go unchanged to ImageAttribute, and so do those of the large-image variant.
        /// </summary>
        public ConceptSmallImageAttribute(System.Type assemblyType, string resourceName)
            : base(assemblyType, resourceName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConceptLargeImageAttribute : ImageAttribute
    {
        public ConceptLargeImageAttribute(Type assemblyType, string resourceName)
            : base(assemblyType, resourceName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConceptVectorImageAttribute : Attribute
    {
        /// <summary>
        /// Only a resource name is given. Unlike the bitmap image attributes, there is no assembly
        /// type.
        /// </summary>
        public ConceptVectorImageAttribute(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName
        {
            get;
            private set;
        }
    }
}
