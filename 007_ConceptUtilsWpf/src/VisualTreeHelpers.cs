using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Markup.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Helper class for querying the DependencyObject tree.
    /// </summary>
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// Gets the visual parent, or the parent of a content element.
        /// </summary>
        /// <param name="dependencyOject"></param>
        /// <returns></returns>
        public static DependencyObject GetVisualParent(DependencyObject dependencyOject)
        {
            // A null input yields null, so the upward loops below end when they walk past the
            // root.
            if (dependencyOject == null)
                return null;

            // If this a framework content element, then use its parent. 
            var fce = dependencyOject as ContentElement;
            if (fce != null)
            {
                var parent = ContentOperations.GetParent(fce);
                if (parent == null)
                {
                    parent = (fce as FrameworkContentElement).IfNotNull(fce_ => fce_.Parent);
                }
                return parent;
            }

            // Any other input must be a Visual or Visual3D, or VisualTreeHelper throws.
            return VisualTreeHelper.GetParent(dependencyOject);
        }

        /// <summary>
        /// Helper to find the parent of given type
        /// </summary>
        /// <typeparam name="T">The type of the parent</typeparam>
        /// <param name="child">The given child</param>
        /// <returns>Parent of type T by docking up the hierarchy</returns>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            // This walks only VisualTreeHelper parents, so every object on the path must be a
            // Visual or Visual3D. Content elements go through FindFirstAncestor instead. The child
            // itself is never tested.
            if (child == null)
                return default(T);
            // Get the parent DependencyObject
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // We've reached the end of the tree
            if (parentObject == null)
                return default(T);

            // Check if the parent matches the type we're looking for
            if (parentObject is T)
                return parentObject as T;
            return FindVisualParent<T>(parentObject);
        }

        /// <summary>
        /// Helper to find the first parent (dock up) of given type
        /// </summary>
        /// <typeparam name="T">The type of the parent</typeparam>
        /// <param name="dependencyOject">The given child</param>
        /// <returns>The first parent of type  T or default(T)</returns>
        public static T FindFirstAncestor<T>(this DependencyObject dependencyOject) where T : DependencyObject
        {
            // The start object is skipped: the first test is on its parent. Null input returns
            // default(T) after one step.
            do
            {
                dependencyOject = GetVisualParent(dependencyOject);
                if (dependencyOject is T)
                    return dependencyOject as T;
            } while (dependencyOject != null);

            return default(T);
        }

        /// <summary>
        /// Helper to find the first parent (dock up) of given type (or self)
        /// </summary>
        /// <typeparam name="T">The type of the parent</typeparam>
        /// <param name="dependencyOject">The given child</param>
        /// <returns>The first parent of type  T or default(T)</returns>
        public static T FindFirstAncestorOrSelf<T>(DependencyObject dependencyOject) where T : DependencyObject
        {
            // The start object is tested first, so an element of type T returns itself.
            while (dependencyOject != null)
            {
                if (dependencyOject is T)
                    return dependencyOject as T;

                dependencyOject = GetVisualParent(dependencyOject);
            }

            return default(T);
        }

        /// <summary>
        /// Traverses the visual tree in order to locate a child of the given type and with the given name.
        /// </summary>
        /// <typeparam name="T">Type of the child element to find</typeparam>
        /// <param name="parent">Element to start search from</param>
        /// <param name="childName">Name of the child</param>
        /// <returns>The child it self</returns>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent is valid.
            if (parent == null) return null;

            // Depth-first in child index order. A child of type T is tested by name and returned;
            // when its name differs, its own descendants are searched like any other child's.
            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // If the child is not of the request child type child
                if (child as T == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;

                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }

                    // The named child may be nested inside this one.
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Same as FindFirstChildDownVisualTree: the first T in depth-first, child-index order,
        /// excluding the start object.
        /// </summary>
        public static T FindFirstChild<T>(DependencyObject dependencyOject) where T : DependencyObject
        { return FindFirstChildDownVisualTree<T>(dependencyOject); }

        /// <summary>
        /// Helper to find the first child of given type
        /// </summary>
        /// <typeparam name="T">The type of the child</typeparam>
        /// <param name="dependencyOject">The given parent</param>
        /// <returns>Type T of the child </returns>
        public static T FindFirstChildDownVisualTree<T>(DependencyObject dependencyOject) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyOject); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dependencyOject, i);
                if (child is T)
                    return (T)child;

                // Walk the tree.
                child = (DependencyObject)FindFirstChildDownVisualTree<T>(child);
                // Stops on the first subtree that holds a match, so later siblings are never
                // visited.
                if (child != null)
                    return (T)child;
            }
            return default(T);
        }

        /// <summary>
        /// Provides a fluent expression to evalue if an object is not null and
        /// derived a result. Otherwise returns null
        /// </summary>
        public static U IfNotNull<T, U>(this T t, Func<T, U> fn)
            where T : class
        {
            // fn runs only for a non-null t. Otherwise the result is default(U), which is null for
            // reference types and zero for value types.
            return t != null ? fn(t) : default(U);
        }

        /// <summary>
        /// The focus call is queued at ApplicationIdle, so it runs after pending layout and
        /// rendering work. Focusing straight away could hit an element that is not yet ready to
        /// take focus. The method returns before focus moves.
        /// </summary>
        public static void Focus(UIElement element)
        {
            element.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                // Sets logical focus, then keyboard focus explicitly, because the first call alone
                // may leave keyboard focus elsewhere.
                element.Focus();
                Keyboard.Focus(element);
            }));
        }


        /// <seealso cref="http://stackoverflow.com/questions/6131183/how-to-get-all-bindings-in-a-wpf-window"/>
        public static IEnumerable<BindingBase> GetBindingsRecursive(DependencyObject dObj)
        {
            // Collects the element's own bindings first, then each visual child's subtree in child
            // index order, so results come in pre-order.
            List<BindingBase> bindings = new List<BindingBase>();
            bindings.AddRange(GetBindingObjects(dObj));

            //Drill down
            var count = VisualTreeHelper.GetChildrenCount(dObj);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(dObj, i) as DependencyObject;
                    bindings.AddRange(GetBindingsRecursive(child));
                }
            }
            return bindings;
        }

        /// <seealso cref="http://stackoverflow.com/questions/6131183/how-to-get-all-bindings-in-a-wpf-window"/>
        public static IEnumerable<BindingBase> GetBindingObjects(object element)
        {
            // The properties come from the markup writer's view of the element, not from every
            // registered property. A property it does not report is never checked for a binding.
            List<DependencyProperty> dps = new List<DependencyProperty>();
            dps.AddRange(GetDependencyProperties(element));
            dps.AddRange(GetAttachedProperties(element));

            // Properties without a binding give null and are filtered out. The query is lazy and
            // runs when enumerated.
            return from d in dps.Select(dp => BindingOperations.GetBindingBase(element as DependencyObject, dp))
                   where d != null
                   select d;
        }

        /// <seealso cref="http://stackoverflow.com/questions/6131183/how-to-get-all-bindings-in-a-wpf-window"/>
        public static IEnumerable<BindingExpression> GetBindingExpressionsRecursive(FrameworkElement dObj)
        {
            // Same pre-order walk as GetBindingsRecursive, but it yields live BindingExpressions
            // rather than the Binding definitions.
            List<BindingExpression> bindings = new List<BindingExpression>();
            bindings.AddRange(GetBindingExpressions(dObj));

            //Drill down
            var count = VisualTreeHelper.GetChildrenCount(dObj);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    FrameworkElement child = VisualTreeHelper.GetChild(dObj, i) as FrameworkElement;
                    bindings.AddRange(GetBindingExpressionsRecursive(child));
                }
            }
            return bindings;
        }

        /// <seealso cref="http://stackoverflow.com/questions/6131183/how-to-get-all-bindings-in-a-wpf-window"/>
        public static IEnumerable<BindingExpression> GetBindingExpressions(FrameworkElement dObj)
        {
            List<DependencyProperty> dps = new List<DependencyProperty>();
            dps.AddRange(GetDependencyProperties(dObj));
            dps.AddRange(GetAttachedProperties(dObj));

            return from d in dps.Select(dp => dObj.GetBindingExpression(dp))
                   where d != null
                   select d;
        }

        /// <seealso cref="http://stackoverflow.com/questions/6131183/how-to-get-all-bindings-in-a-wpf-window"/>
        public static List<DependencyProperty> GetDependencyProperties(object element)
        {
            List<DependencyProperty> dependencyProperties = new List<DependencyProperty>();

            MarkupObject markupObject = MarkupWriter.GetMarkupObjectFor(element);
            if (markupObject != null)
            {
                foreach (MarkupProperty mp in markupObject.Properties)
                {
                    // Plain CLR properties reported by the markup writer have no
                    // DependencyProperty and are left out.
                    if (mp.DependencyProperty != null)
                    {
                        dependencyProperties.Add(mp.DependencyProperty);
                    }
                }
            }
            return dependencyProperties;
        }

        /// <seealso cref="http://stackoverflow.com/questions/6131183/how-to-get-all-bindings-in-a-wpf-window"/>
        public static List<DependencyProperty> GetAttachedProperties(object element)
        {
            List<DependencyProperty> dependencyProperties = new List<DependencyProperty>();

            MarkupObject markupObject = MarkupWriter.GetMarkupObjectFor(element);
            if (markupObject != null)
            {
                foreach (MarkupProperty mp in markupObject.Properties)
                {
                    if (mp.IsAttached)
                    {
                        dependencyProperties.Add(mp.DependencyProperty);
                    }
                }
            }
            return dependencyProperties;
        }

        /// <summary>
        /// Helper to find the parent of given type
        /// </summary>
        /// <typeparam name="T">The type of the parent</typeparam>
        /// <param name="child">The given child</param>
        /// <returns>Parent of type T calling LogicalTreeHelper.GetParent</returns>
        public static T FindLogicalParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Logical tree only. The child itself is not tested, and the walk ends at the first
            // object of type T or at the logical root.
            if (child == null)
                return default(T);
            // Get the parent DependencyObject
            var parentObject = LogicalTreeHelper.GetParent(child);

            // We've reached the end of the tree
            if (parentObject == null)
                return default(T);

            T parent = parentObject as T;

            // Check if the parent matches the type we're looking for
            if (parent != null)
                return parent;
            return FindLogicalParent<T>(parentObject);
        }

        /// <summary>
            /// Helper to find the first child of given type (calling LogicalTreeHelper.GetChildren)
        /// </summary>
        /// <typeparam name="T">The type of the child</typeparam>
        /// <param name="dependencyOject">The given parent</param>
        /// <returns>Type T of the child </returns>
        public static T FindFirstChildDownLogicalTree<T>(DependencyObject dependencyOject) where T : DependencyObject
        {
            // GetChildren can return non-DependencyObject content, such as strings. That content
            // is skipped and not walked.
            foreach (var child in LogicalTreeHelper.GetChildren(dependencyOject))
            {
                var childDepObj = child as DependencyObject;
                if (childDepObj != null)
                {
                    if (childDepObj is T)
                        return (T)childDepObj;

                    // Walk the tree.
                    var found = FindFirstChildDownLogicalTree<T>(childDepObj);
                    if (found != null)
                        return found;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Copied from extended visual tree helper
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <returns></returns>
        public static DependencyObject GetVisualThenLogicalParent(DependencyObject dependencyObject)
        {
            // Visual parent first, with the same content-element rule as GetVisualParent. The
            // logical parent is used only when no visual parent exists.
            DependencyObject result = null;

            if (dependencyObject != null)
            {
                // If this a framework content element, then use its parent.
                ContentElement contentElement = dependencyObject as ContentElement;
                if (contentElement != null)
                {
                    DependencyObject parent = ContentOperations.GetParent(contentElement);
                    if (parent == null)
                    {
                        parent = (contentElement as FrameworkContentElement).IfNotNull(fce => fce.Parent);
                    }

                    result = parent;
                }
                else
                {
                    result = VisualTreeHelper.GetParent(dependencyObject);
                }

                if (result == null)
                {
                    result = LogicalTreeHelper.GetParent(dependencyObject);
                }
            }

            return result;
        }

        /// <summary>
        /// Discards the depth and returns only the ancestor, or null.
        /// </summary>
        public static T FindVisualThenLogicalAncestor<T>(DependencyObject child) where T : DependencyObject
        {
            T ancestor;
            FindVisualThenLogicalAncestor(child, out ancestor);
            return ancestor;
        }

        /// <summary>
        /// Returns the depth of the match: 1 for the direct parent, 0 when none is found. Matching
        /// is on exact type, so a subclass of T does not count.
        /// </summary>
        public static int FindVisualThenLogicalAncestor<T>(DependencyObject child, out T ancestor) where T : DependencyObject
        {
            DependencyObject obj;
            int lever = FindVisualThenLogicalAncestorOfTypeRecursive(child, typeof(T), 0, out obj);
            ancestor = obj as T;
            return lever;
        }

        public static int FindVisualThenLogicalAncestorOfType(DependencyObject child,
            Type ancestorType, out DependencyObject ancestor)
        {
            return FindVisualThenLogicalAncestorOfTypeRecursive(child, ancestorType, 0, out ancestor);
        }

        private static int FindVisualThenLogicalAncestorOfTypeRecursive(DependencyObject child,
            Type ancestorType, int currentAncestorLever, out DependencyObject ancestor)
        {
            // Zero is the "not found" result. A match is always at depth 1 or more, so the two
            // never collide.
            if (child == null)
            {
                ancestor = null;
                return 0;
            }

            // The level counts steps up from the original child, so it rises before each parent is
            // examined.
            currentAncestorLever++;
            // Non-Visual inputs such as content elements make VisualTreeHelper throw. Only Visuals
            // and Visual3Ds can be walked here.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
            {
                // backup logical check
                parent = LogicalTreeHelper.GetParent(child);
                if (parent == null)
                {
                    // actually there's no more leever parent
                    ancestor = null;
                    return 0;
                }
            }

            // Exact type comparison: derived types are not matched.
            if (parent.GetType() == ancestorType)
            {
                ancestor = parent;
                return currentAncestorLever;
            }

            return FindVisualThenLogicalAncestorOfTypeRecursive(parent, ancestorType, currentAncestorLever, out ancestor);
        }

    }
}
