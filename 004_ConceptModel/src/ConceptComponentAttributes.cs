using System;
using System.Collections.Generic;
using System.Linq;

namespace Concept.Model
{
    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     usage descriptor for ConceptSerializedAttribute class 
    /// </summary>
    /// <remarks>
    ///     we can have multiples ConceptSerializedAttribute on the same element but not on 2 elements which herit from one other ( evil Diamond ) 
    /// </remarks>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ConceptSerializedAttribute : Attribute
    {
        //------------------------------------------------------------------------
        //
        /// <summary>
        ///      Create new instance of <see cref="ConceptSerializedAttribute"/> with default properties
        /// </summary>
        public ConceptSerializedAttribute()
        {
            // Int32.MaxValue as the default index puts attributes with no explicit index after
            // every attribute that was given one, because lower values are serialized first.
            Index = Int32.MaxValue;
            // The default subject is the empty string, not null. So an attribute built with no
            // arguments carries a concrete empty subject, which is different from the "all
            // subjects" meaning the summary gives to null.
            Subject = "";
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptSerializedAttribute"/> with serialized specific subject
        /// </summary>
        /// <param name="subject">Subject</param>
        public ConceptSerializedAttribute(string subject)
            : this()
        {
            // Chaining through this() sets Index to Int32.MaxValue first, so only the subject
            // differs from the default constructor.
            Subject = subject;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptSerializedAttribute"/> with preserved index specific subject
        /// </summary>
        /// <param name="index">apply priority in list of component declared as serialized </param>
        /// <param name="subject">Subject (null means all subjects)</param>
        public ConceptSerializedAttribute(int index, string subject = "")
            : this( subject)
        {
            // Index is assigned after the chained constructors run, so it overrides the
            // Int32.MaxValue default they set. Negative values are accepted and sort before
            // everything else.
            Index = index;
        }


        #region public properties

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     apply priority in list of component declared as serialized  default: Int32.MaxValue
        /// </summary>
        /// <remarks>
        ///     lower value are serialized first
        /// </remarks>
        public int Index
        {
            get;
            set;
        }


        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     specific subject  (null means all subject) default = ""
        /// </summary>
        public string Subject
        {
            get;
            // The private setter means Subject can only be chosen through a constructor argument.
            // Index, by contrast, can also be set as a named argument in the attribute usage.
            private set;
        }

        #endregion

    }

    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     usage descriptor for ConceptAutoCreate attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConceptAutoCreateDefault : Attribute
    {

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptAutoCreateDefault"/> with AutoCreate options
        /// </summary>
        /// <param name="mustAutoCreate">is it mendatory to  always rebuild the object when missing and  serialize values? <see cref="MustAutoCreate"/> </param>
        public ConceptAutoCreateDefault(bool mustAutoCreate)
        {
            // No parameterless constructor exists, so every use of this attribute must state the
            // auto-create choice explicitly.
            MustAutoCreate = mustAutoCreate;
        }

        #region public propertis

        //------------------------------------------------------------------------
        /// <summary>
        ///     is it mandatory to always rebuild the object when missing and serialize values
        /// </summary>
        public bool MustAutoCreate
        {
            get;
            set;
        }

        #endregion
    }


    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     definition of a default value attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConceptDefaultValueAttribute : Attribute
    {

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptDefaultValueAttribute"/> with specified default value
        /// </summary>
        /// <param name="defaultValue">default value of the property</param>
        public ConceptDefaultValueAttribute(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        #region public properties

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///    default value of the property
        /// </summary>
        public object DefaultValue
        {
            get;
            private set;
        }

        #endregion
    }

    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     if applied to an <see cref="ConceptElement"/> type it add services to that type that activate the instantiation of a specific provided component
    /// </summary>
    /// <remarks>
    ///     this will add a became a new property named <see cref="ConceptElement.ProvidedComponents"/> that will be automatically filled with new instance
    ///     provided component are similar service that can be added to any  <see cref="ConceptElement"/> but depends of presence of an attribute
    ///     unlike other types of service they are based on Prototype and are cloned when asked
    ///     you can also declare optional associated attributes:
    ///     <see cref="ConceptAffectedValueAttributeAttribute"/>      => manage actions over an associated value
    ///     <see cref="ConceptTransformerAttributeAttribute"/>        => manage association of the provided component to other component on the same object
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public abstract class BaseConceptProvidedComponentAttribute : Attribute
    {
        /// <summary>
        /// Subclasses use this type differently. ConceptProvidedComponentAttribute instantiates it
        /// directly, while ConceptProvidedHierarchyAttribute uses it as the base that every
        /// matching element class is tested against.
        /// </summary>
        protected readonly Type _providedType;

        #region public information properties

        /// <summary>
        /// Each call builds new factories bound to the given owner, so the factories are never
        /// shared between owners.
        /// </summary>
        public abstract IEnumerable<ConceptProvidedFactory> Factories(ConceptElement owner);

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="BaseConceptProvidedComponentAttribute"/> with associated <paramref name="providedComponentType"/>
        /// </summary>
        /// <param name="providedComponentType">type associated to that attribute </param>
        /// <param name="inherited">if we can inherit the service to <see cref="ConceptElementClass"/> element that herits from the current one</param>
        /// <param name="defaultDisplayFormat"> format of the displayName of the component eg: "Displayed Datas for {0} <see cref="ConceptProvidedComponentAttribute.KeyDisplayFormat"/>  for how to use it</param>
        public BaseConceptProvidedComponentAttribute(Type providedComponentType, bool inherited, string keyDisplayFormat, string defaultDisplayFormat)
        {
            _providedType = providedComponentType;
            Inherited = inherited;
            // A null key format is normalized to empty here, which is why the convenience
            // constructors can pass null for it.
            KeyDisplayFormat = keyDisplayFormat ?? string.Empty;
            // The display format is kept as given, null included. A null value tells Factories to
            // leave the factory's display name format untouched.
            DefaultDisplayFormat = defaultDisplayFormat;
        }

        #endregion

        #region public properties


        /// <summary>
        /// This value is never null after construction, because the constructor replaces null with
        /// an empty string.
        /// </summary>
        public string KeyDisplayFormat
        {
            get;
            private set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///  default format of the displayName of the component eg: "Displayed Datas for {0}
        /// </summary>
        /// <remarks>
        ///   a value of null there means we keep the people default
        /// </remarks>
        public string DefaultDisplayFormat
        {
            get;
            private set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     if this service is propagated to all child added to this one
        /// </summary>
        public bool Inherited
        {
            get;
            private set;
        }

        #endregion
    }

    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     if applied to an <see cref="ConceptElement"/> type it add services to that type that activate the instantiation of a specific provided component
    /// </summary>
    /// <remarks>
    ///     this will add a became a new property named <see cref="ConceptElement.ProvidedComponents"/> that will be automatically filled with new instance
    ///     provided component are similar service that can be added to any  <see cref="ConceptElement"/> but depends of presence of an attribute
    ///     unlike other types of service they are based on Prototype and are cloned when asked
    ///     you can also declare optional associated attributes:
    ///     <see cref="ConceptAffectedValueAttributeAttribute"/>      => manage actions over an associated value
    ///     <see cref="ConceptTransformerAttributeAttribute"/>        => manage association of the provided component to other component on the same object
    /// </remarks>
    public class ConceptProvidedComponentAttribute : BaseConceptProvidedComponentAttribute
    {

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptProvidedComponentAttribute"/> with associated <paramref name="providedComponentType"/>
        /// </summary>
        /// <param name="providedComponentType">type associated to that attribute </param>
        /// <param name="inherited">if we can inherit the service to <see cref="ConceptElementClass"/> element that herits from the current one</param>
        /// <param name="defaultDisplayFormat"> format of the displayName of the component eg: "Displayed Datas for {0} <see cref="KeyDisplayFormat"/>  for how to use it</param>
        public ConceptProvidedComponentAttribute(Type providedComponentType, bool inherited, string keyDisplayFormat, string defaultDisplayFormat)
            : base(providedComponentType, inherited, keyDisplayFormat, defaultDisplayFormat)
        {

        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptProvidedComponentAttribute"/> with associated <paramref name="providedComponentType"/>
        /// </summary>
        /// <param name="providedComponentType">type associated to that attribute </param>
        /// <param name="inherited">if we can inherit the service to <see cref="ConceptElementClass"/> element that herits from the current one</param>
        /// <param name="defaultDisplayFormat"> format of the displayName of the component eg: "Displayed Datas for {0}  <see cref="KeyDisplayFormat"/> for how to use it</param>
        public ConceptProvidedComponentAttribute(Type providedComponentType, bool inherited = false, string defaultDisplayFormat = null)
            : this(providedComponentType, inherited, null, defaultDisplayFormat)
        {

        }

        #region override

        /// <summary>
        /// The result is lazily evaluated. Each enumeration builds a new ConceptProvidedFactory, so
        /// enumerating twice yields two distinct factories.
        /// </summary>
        public override IEnumerable<ConceptProvidedFactory> Factories(ConceptElement owner)
        {
            var x = new ConceptProvidedFactory(_providedType, owner);
            // A null display format skips the call entirely. KeyDisplayFormat alone, even when
            // non-empty, has no effect without a DefaultDisplayFormat.
            if (DefaultDisplayFormat != null)
            {
                x.SetDisplayNameFormat(KeyDisplayFormat, DefaultDisplayFormat);
            }
            yield return x;
        }

        #endregion
    }


    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     use to associated a provided component have to be seen as a Hierarchy provided (recursive QueryComponent provided) and propagated over people assocated and people under heritages
    /// </summary>
    public class ConceptProvidedHierarchyAttribute : BaseConceptProvidedComponentAttribute
    {
        #region ctor

        public ConceptProvidedHierarchyAttribute(Type providedComponentType, bool inherited, string keyDisplayFormat, string defaultDisplayFormat)
            : base(providedComponentType, inherited, keyDisplayFormat, defaultDisplayFormat)
        {
        }

        public ConceptProvidedHierarchyAttribute(Type providedComponentType, bool inherited = false, string defaultDisplayFormat = null)
            : this(providedComponentType, inherited, null, defaultDisplayFormat)
        {
        }

        #endregion

        #region BaseConceptProvidedComponentAttribute

        /// <summary>
        /// This yields one factory for each registered element class that matches the provided
        /// type, in the order of PluginClassManager.AllConceptElementClassList. If nothing matches,
        /// the sequence is empty.
        /// </summary>
        public override IEnumerable<ConceptProvidedFactory> Factories(ConceptElement owner)
        {
            // The class list is read again on every enumeration, so classes registered later show
            // up the next time the sequence is enumerated.
            foreach (Type uiType in PluginClassManager.AllConceptElementClassList)
            {
                // The check tests each registered class against the provided type and passes false
                // as its third argument. Only classes that pass get a factory.
                if (ConceptModelUtils.IsTypeValid(uiType, _providedType, false))
                {
                    var x = new ConceptProvidedFactory(uiType, owner);
                    if (DefaultDisplayFormat != null)
                    {
                        x.SetDisplayNameFormat(KeyDisplayFormat, DefaultDisplayFormat);
                    }
                    yield return x;
                }
            }
            // This statement is redundant, since the iterator ends at the close of the loop
            // anyway.
            yield break;
        }
        #endregion

    }

    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     on a ConceptElement => gives a generic type where we could generate a new ConceptViewBinding from a current element visible property by default using factory of ConceptFactories ( using :
    ///     - view search into the view
    ///     - viewType or viewTypeName give the default type used as editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class ConceptViewAttribute : Attribute
    {
        #region ctor

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptViewAttribute"/> with associated type 
        /// </summary>
        /// <param name="type">default editor 'view/editor' definition type used when generation a new editor for this model property</param>
        public ConceptViewAttribute(Type type)
            : this(type, string.Empty, "", "")
        {
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptViewAttribute"/> with associated type and properties
        /// </summary>
        /// <param name="type">view/editor definition type used when generation a new editor for this model property</param>
        /// <param name="viewPropertyName">property  in the view definition used when generation a new editor for this model property</param>
        /// <param name="modelPropertyName">if not empty _modelPropertyName is used to declare that editor have to use a subpart editor of a bigger model  <see cref="ConceptViewAttribute.ModelPropertyName"/></param>
        /// <param name="subject">subject associated this attribute </param>
        public ConceptViewAttribute(Type type, string viewPropertyName, string modelPropertyName = "", string subject = "")
        {
            Type = type;
            ViewPropertyName = viewPropertyName;
            ModelPropertyName = modelPropertyName;
            // Subject defaults to the empty string here as well, which matches
            // ConceptSerializedAttribute's default subject.
            Subject = subject;
        }

        #endregion

        #region public properties

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     view type is the view/editor definition type used when generation a new editor for this model property
        /// </summary>
        public Type Type
        {
            get;
            private set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     view property name is the property  in the view definition used when generation a new editor for this model property
        /// </summary>
        public string ViewPropertyName
        {
            get;
            private set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     if not empty _modelPropertyName is used to declare that editor have to use a subpart editor of a bigger model
        /// </summary>
        public string ModelPropertyName
        {
            get;
            private set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     subject associated this attribute
        /// </summary>
        public string Subject
        {
            get;
            private set;
        }

        #endregion

    }

    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     on a ConceptElement ;gives a generic type where we could generate a new ConceptViewProperty from a current element visible property direct value
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class ConceptViewPropertyAttribute : Attribute
    {
        #region ctor

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptViewPropertyAttribute"/> with associated properties without translation
        /// </summary>
        /// <param name="name">name of the destination value meta element</param>
        /// <param name="value">direct value associated to the destination value meta element</param>
        /// <param name="subject">subject associated this attribute </param>
        public ConceptViewPropertyAttribute(string name, object value, string subject = "")
        {
            Value = value;
            ViewPropertyName = name;
            Subject = subject;
            // IsValid is always true after this constructor. Only subclasses, through the
            // protected setter, can clear it.
            IsValid = true;
        }

        #endregion

        #region public properties

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     name of the destination value meta element
        /// </summary>
        public string ViewPropertyName
        {
            get;
            private set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     direct value associated to the destination value meta element
        /// </summary>
        public object Value
        {
            get;
            protected set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///      subject associated this attribute
        /// </summary>
        public string Subject
        {
            get;
            protected set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     is the value valid data
        /// </summary>
        public bool IsValid
        {
            get;
            protected set;
        }
        #endregion

    }

    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     on a ConceptElement ;gives a generic type where we could generate a new ConceptViewProperty from a current element visible property Intl value
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class ConceptViewPropertyIntlAttribute : Attribute
    {
        #region ctor

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptViewPropertyIntlAttribute"/> with associated type 
        /// </summary>
        /// <param name="name">name of the destination value meta element</param>
        /// <param name="intlKey">internationalisation key associated this value</param>
        /// <param name="defaultValue">default Value associated this value</param>
        /// <param name="subject">subject associated this attribute </param>
        public ConceptViewPropertyIntlAttribute(string name, string intlKey, string defaultValue, string subject = "")
        {
            DefaultValue = defaultValue;
            IntlKey = intlKey;
            ViewPropertyName = name;
            Subject = subject;
            // IsValid starts true no matter what the key or default value contain. No check is
            // done here.
            IsValid = true;
        }

        #endregion

        #region public properties

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     name of the destination value meta element
        /// </summary>
        public string ViewPropertyName
        {
            get;
            private set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     defaultValue associated this value
        /// </summary>
        public string DefaultValue
        {
            get;
            protected set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     internationalisation key associated this value
        /// </summary>
        public string IntlKey
        {
            get;
            protected set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     subject associated this attribute
        /// </summary>
        public string Subject
        {
            get;
            protected set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     is the name and intl values valid
        /// </summary>
        public bool IsValid
        {
            get;
            protected set;
        }

        #endregion
    }



    //------------------------------------------------------------------------
    //
    /// <summary>
    ///     on a ConceptElement ;gives a generic type where we could bind a new ConceptViewProperty Visible properties to the current element visible property direct value
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class ConceptViewPropertyBindingAttribute : Attribute
    {
        #region ctor

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     Create new instance of <see cref="ConceptViewPropertyBindingAttribute"/> with associated type 
        /// </summary>
        /// <param name="viewPropertyName">name of the view property we want to bind to the current model element</param>
        /// <param name="modelPropertyName">name of the current model element property we want to map to the view property</param>
        /// <param name="subject">subject associated this attribute </param>
        public ConceptViewPropertyBindingAttribute(string viewPropertyName, string modelPropertyName, string subject = "")
        {
            ViewPropertyName = viewPropertyName;
            ModelPropertyName = modelPropertyName;
            Subject = subject;
            // IsValid starts true and the names are not checked here. Only a subclass can change
            // IsValid.
            IsValid = true;
        }

        #endregion

        #region public properties

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///      name of the view property we want to bind to the current model element
        /// </summary>
        public string ViewPropertyName
        {
            get;
            private set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     name of the current model element property we want to map to the view property
        /// </summary>
        public object ModelPropertyName
        {
            // This property is typed as object, but the constructor only ever stores a string in
            // it.
            get;
            protected set;
        }

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     subject associated this attribute
        /// </summary>
        public string Subject
        {
            get;
            protected set;
        }
        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     check if the binding names are valid names that can be bound
        /// </summary>
        public bool IsValid
        {
            get;
            protected set;
        }

        #endregion

    }

    //----------------------------------------------------------------------
    //
    /// <summary>
    ///  mark a concept element as having a default custom editor that could be shown to display it
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ConceptEditorAttribute : ConceptViewAttribute
    {
        #region ctor

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     define first type used as ViewType people hold viewer/editing
        /// </summary>
        /// <param name="type">view type (or element type)</param>
        /// <param name="types">list of extra editors type</param>
        public ConceptEditorAttribute(Type type, params Type[] types)
            : base(type)
        {
            _types = types ?? new Type[0];
        }

        private readonly Type[] _types;
        #endregion

        #region public properties

        //------------------------------------------------------------------------
        //
        /// <summary>
        ///     return all viewtype that could be used as editor
        /// </summary>
        public IEnumerable<Type> Types
        {
            // This yields the type given first, followed by the extra editor types.
            get
            {
                yield return Type;
                foreach (Type extra in _types)
                {
                    yield return extra;
                }
                yield break;
            }
        }
        #endregion

    }


}
