// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#endregion

namespace Ocf
{
    /// <summary>
    /// Serves one object (Target) to Ocf clients: its public [Invocable] properties and methods,
    /// inherited ones included, under the given access. A plain reflector has no children; derive
    /// and override GetChildNames and GetChild to serve a tree. Members are always invoked on Target.
    /// </summary>
    public class InvocableReflector
    {
        #region Constructors

        public InvocableReflector(object target, InvocationAccess access)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            Target = target;
            Access = access;
        }

        #endregion

        #region Properties

        public object Target { get; private set; }

        public InvocationAccess Access { get; private set; }

        #endregion

        #region Tree (override points)

        /// <summary>
        /// Names of the children reachable with GetChild; none for a plain reflector.
        /// </summary>
        public virtual IEnumerable<string> GetChildNames()
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Reflector of the child with this name, or null when there is none.
        /// </summary>
        public virtual InvocableReflector GetChild(string name)
        {
            return null;
        }

        #endregion

        #region Invocation (used by DynamicInvocationServer)

        internal List<MetaDataMember> GetMetaData()
        {
            var result = GetChildNames().Select(name => new MetaDataMember(name, MemberType.Child)).ToList();
            foreach (var member in GetMembers())
            {
                var property = member as PropertyInfo;
                if (property != null)
                {
                    var kind = property.GetSetMethod() != null && Allows(InvocationAccess.Write) ? MemberType.Property : MemberType.Reading;
                    result.Add(new MetaDataMember(property.Name, kind));
                }

                if (member is MethodInfo)
                    result.Add(new MetaDataMember(member.Name, MemberType.Method));
            }

            return result;
        }

        internal object GetValue(string memberName)
        {
            var property = FindProperty(memberName);
            if (!Allows(InvocationAccess.Read))
                throw new OcfException(String.Format("Access denied: property '{0}' cannot be read under access {1}", memberName, Access));

            var getter = property.GetGetMethod();
            if (getter == null)
                throw new OcfException(String.Format("Property '{0}' cannot be read", memberName));

            return Invoke(getter, new object[0]);
        }

        internal void SetValue(string memberName, string value)
        {
            var property = FindProperty(memberName);
            if (!Allows(InvocationAccess.Write))
                throw new OcfException(String.Format("Access denied: property '{0}' cannot be written under access {1}", memberName, Access));

            var setter = property.GetSetMethod();
            if (setter == null)
                throw new OcfException(String.Format("Property '{0}' is read-only", memberName));

            Invoke(setter, new[] { OcfProtocol.Parse(value, property.PropertyType) });
        }

        /// <summary>
        /// Reads a property when no argument is given and one has this name; otherwise calls the
        /// method with this name whose arguments (by count, then by type) convert.
        /// </summary>
        internal object Evaluate(string memberName, string[] args, out bool isVoid)
        {
            isVoid = false;
            if (args.Length == 0 && GetMembers().OfType<PropertyInfo>().Any(p => p.Name == memberName))
                return GetValue(memberName);

            var methods = GetMembers().OfType<MethodInfo>().Where(m => m.Name == memberName).ToList();
            if (methods.Count == 0)
                throw new OcfException(String.Format("No invocable member '{0}'", memberName));
            if (!Allows(InvocationAccess.Read))
                throw new OcfException(String.Format("Access denied: method '{0}' cannot be called under access {1}", memberName, Access));

            string lastError = null;
            foreach (var method in methods)
            {
                var parameters = method.GetParameters();
                if (parameters.Length != args.Length)
                    continue;

                var values = new object[args.Length];
                try
                {
                    for (var i = 0; i < args.Length; i++)
                        values[i] = OcfProtocol.Parse(args[i], parameters[i].ParameterType);
                }
                catch (OcfException ex)
                {
                    lastError = String.Format("Arguments of '{0}': {1}", memberName, ex.Message);
                    continue;
                }

                isVoid = method.ReturnType == typeof(void);
                return Invoke(method, values);
            }

            throw new OcfException(lastError ?? String.Format("No method '{0}' takes {1} argument(s)", memberName, args.Length));
        }

        /// <summary>
        /// Public instance properties (no indexers) and methods of Target carrying [Invocable],
        /// declared or inherited. For a property redeclared with new, the most derived one.
        /// </summary>
        IEnumerable<MemberInfo> GetMembers()
        {
            var type = Target.GetType();
            var properties = new Dictionary<string, PropertyInfo>();
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || !Attribute.IsDefined(property, typeof(InvocableAttribute), true))
                    continue;

                PropertyInfo known;
                if (!properties.TryGetValue(property.Name, out known) || property.DeclaringType.IsSubclassOf(known.DeclaringType))
                    properties[property.Name] = property;
            }

            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition && Attribute.IsDefined(m, typeof(InvocableAttribute), true));

            return properties.Values.Cast<MemberInfo>().Concat(methods).ToList();
        }

        bool Allows(InvocationAccess access)
        {
            return (Access & access) == access;
        }

        PropertyInfo FindProperty(string memberName)
        {
            var property = GetMembers().OfType<PropertyInfo>().FirstOrDefault(p => p.Name == memberName);
            if (property == null)
                throw new OcfException(String.Format("No invocable property '{0}'", memberName));
            return property;
        }

        object Invoke(MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(Target, args);
            }
            catch (TargetInvocationException ex)
            {
                var inner = ex.InnerException ?? ex;
                throw new OcfException(String.Format("{0}: {1}", inner.GetType().Name, inner.Message), inner);
            }
        }

        #endregion
    }
}
