/*
 * Converts BinaryData subclasses such as PngData to and from Base64 text. ConvertTo encodes the
 * byte list and turns null into an empty string. ConvertFrom decodes into a new T and turns a null
 * or empty string back into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Concept.Utils;

namespace Concept.Model
{
    public class BinaryToStringConverter<T> : ConceptStringConverter where T : BinaryData, new()
    {
        public override Type Type
        {
            get { return typeof(T); }
        }

        public override string ConvertTo(object value)
        {
            if (value != null)
            {
                BinaryData data = value as BinaryData;
                if (data != null)
                {
                    // For example, the bytes 1, 2, 3 encode as "AQID".
                    return Convert.ToBase64String(data.ToArray());
                }
                else
                {
                    throw new NotSupportedException(
                        string.Format("Type '{0}' not supported by BinaryToStringConverter", value != null ? value.GetType().Name : "null"));
                }
            }

            return string.Empty;
        }

        public override object ConvertFrom(string value)
        {
            if (value != null && value != string.Empty)
            {
                byte[] base64 = Convert.FromBase64String(value);
                // The new() constraint lets the decoded bytes land in the requested subtype rather
                // than in the abstract base.
                T result = new T();
                result.AddRange(base64);
                return result;
            }

            return null;
        }
    }
}
