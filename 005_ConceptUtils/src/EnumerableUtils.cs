/*
 * Static helpers for sequences, many taking the non-generic IEnumerable so they accept any
 * collection. The iterator methods (YieldReturn, Filter, ToEnumerable, Concat) use yield return,
 * so their input is not read until the result is enumerated; the rest walk the input at once.
 * AppendToCollection, ToList, Count and both First overloads treat a null sequence as empty, while
 * the others would throw on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Concept.Utils
{
    public static class EnumerableUtils
    {
        /// <summary>
        /// Wrapping in an iterator hands callers a sequence that cannot be cast back to the
        /// underlying collection.
        /// </summary>
        public static IEnumerable<TSource> YieldReturn<TSource>(this IEnumerable<TSource> source)
        {
            foreach (var item in source)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Items not of type T are skipped, and a null item always fails the is test, so nulls are
        /// dropped. A null filter keeps every T. For example, {1, "a", 2} with T = int and filter x
        /// &gt; 1 yields only 2.
        /// </summary>
        public static IEnumerable<T> Filter<T>(IEnumerable list, Filter<T> filter)
        {
            foreach(var item in list)
            {
                if(item is T && (filter != null ? filter((T)item) : true))
                    yield return (T) item;
            }
        }

        /// <summary>
        /// Every non-null item is an object, so only nulls are removed before the filter runs.
        /// </summary>
        public static IEnumerable Filter(this IEnumerable list, Filter<object> filter)
        {
            return Filter<object>(list, filter);
        }

        /// <summary>
        /// Joins the items with no separator, so {"a", "b"} gives "ab".
        /// </summary>
        public static string ToString(this IEnumerable<string> list)
        {
            string result = string.Empty;

            foreach (var item in list)
            {
                result += item;
            }

            return result;
        }

        /// <summary>
        /// A null enumerable adds nothing. The collection itself must not be null.
        /// </summary>
        public static void AppendToCollection<T>(ICollection<T> collection, IEnumerable<T> enumerable)
        {
            if (enumerable != null)
            {
                foreach (T item in enumerable)
                {
                    collection.Add(item);
                }
            }
        }

        public static List<T> ToList<T>(IEnumerable<T> enumerable)
        {
            List<T> result = new List<T>();
            AppendToCollection<T>(result, enumerable);
            return result;
        }

        public static IEnumerable<T> ToEnumerable<T>(T item)
        {
            yield return item;
        }

        /// <summary>
        /// The == on object compares references, not Equals, so two equal boxed values do not
        /// match.
        /// </summary>
        public static bool Contains(IEnumerable enumerable, object containedObject)
        {
            foreach (var item in enumerable)
                if (item == containedObject)
                    return true;

            return false;
        }

        public static IEnumerable Concat(IEnumerable enumerable1, IEnumerable enumerable2)
        {
            foreach (var item in enumerable1)
                yield return item;

            foreach (var item in enumerable2)
                yield return item;
        }

        public static IEnumerable<T> Concat<T>(IEnumerable<T> enumerable1, IEnumerable<T> enumerable2)
        {
            foreach (var item in enumerable1)
                yield return item;

            foreach (var item in enumerable2)
                yield return item;
        }

        /// <summary>
        /// Returns on the first item, so at most one element is read.
        /// </summary>
        public static bool IsEmpty(IEnumerable enumerable)
        {
            foreach (var item in enumerable)
                return false;

            return true;
        }

        public static int Count(IEnumerable enumerable)
        {
            int result = 0;

            if (enumerable != null)
                foreach (var item in enumerable)
                    result++;

            return result;
        }

        /// <summary>
        /// A null or empty sequence gives default(T), which cannot be told apart from a sequence
        /// whose first item is default(T).
        /// </summary>
        public static T First<T>(IEnumerable<T> enumerable)
        {
            if (enumerable != null)
                foreach (var item in enumerable)
                    return item;

            return default(T);
        }

        public static object First(IEnumerable enumerable)
        {
            if (enumerable != null)
                foreach (var item in enumerable)
                    return item;

            return null;
        }

        /// <summary>
        /// Parsing ignores case. A null or unknown name, or a T that is not an enum, raises an
        /// ArgumentException, which is caught and turned into default(T).
        /// </summary>
        public static T StringToEnum<T>(string name)
        {
            try
            {
                return (T)Enum.Parse(typeof(T), name, true);
            }
            catch (ArgumentException)
            {
                return default(T);
            }
        }
    }
}
