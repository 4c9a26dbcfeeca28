/*
 * Wraps a model type so its instances can be built by reflection and described through attribute
 * data. Id prefers an attribute-supplied id and otherwise falls back to the string built by
 * FactoryId. CreateObject runs the type's constructor, then links the new element back to this
 * factory. DisplayName and Details are read from attributes on first use and cached.
 */
using System;
using System.Reflection;
using Concept.Utils;

namespace Concept.Model
{
    public class ConceptFactory
    {
        private Type _type;
        private IntlText _displayName;
        private IntlText _details;

        public static string FactoryId(Type type)
        {
            if (!type.IsGenericType)
            {
                return type.FullName;
            }

            // type.FullName retorna algo asi como concept.model.ConceptFactoryModel`2 
            // => estamos eliminando los ultimos dos caracteres: `2
            string result = type.FullName.Substring(0, type.FullName.Length - 2);
            Type[] args = type.GetGenericArguments();
            if (args != null)
            {
                foreach (Type arg in args)
                {
                    // Se añade "_" seguido del nombre de cada argumento generico
                    result += "_" + arg.Name;
                }
            }

            return result;
        }


        public ConceptFactory(Type type)
        {
            _type = type;
        }

        public Type Type
        {
            get { return _type; }
        }

        /// <summary>
        /// se encarga de crear nuevas instancias de los objetos del modelo.
        /// </summary>
        public virtual ConceptElement CreateObject()
        {
            ConceptElement result = null;
            try
            {
                // Invocamos de manera dinamica el constructor del tipo de la factoria
                result = _type.InvokeMember(
                    null,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.DeclaredOnly,
                    null,
                    null,
                    null) as ConceptElement;
            }
            catch (TargetInvocationException ex)
            {
                // Only exceptions thrown inside the constructor arrive wrapped in
                // TargetInvocationException, so these alone are rethrown with code 1000.
                throw new ConceptException(this.DisplayName + " factory could not be invoked", 1000, ex);
            }
            if (result != null)
            {
                // The factory is set before AfterFactorySet so that the hook can already read it.
                result.Factory = this;
                result.AfterFactorySet();
            }
            return result;
        }

        public virtual string Id
        {
            get
            {
                string result = ConceptModelUtils.GetAttributeFactoryId(this.Type);
                // An empty string means the type carries no id attribute.
                if (result != String.Empty)
                {
                    return result;
                }
                else
                {
                    return FactoryId(Type);
                }
            }
        }

        public virtual IntlText DisplayName
        {
            get
            {
                // The cast to object makes this a reference check that skips any == overload on
                // IntlText.
                if ((object)_displayName == null)
                {
                    _displayName = ConceptModelUtils.GetAttributeName(this.Type);
                }
                return _displayName;
            }
        }

        public IntlText Details
        {
            get
            {
                // A cached IntlText.Empty is treated as unset, so the attribute is read again.
                if ((object)_details == null || (object)_details == (object)IntlText.Empty)
                {
                    _details = ConceptModelUtils.GetAttributeDetails(this.Type);
                }
                return _details;
            }
        }

        public object Tag { get; set; }
    }
}
