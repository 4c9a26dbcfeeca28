// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

#endregion

namespace Ocf
{
    /// <summary>
    /// Messages of the Ocf datagram protocol, one UTF-8 XML element a datagram:
    /// request <c>&lt;ocf id="1" op="meta|set|eval" path="A\B" member="M"&gt;&lt;a&gt;arg&lt;/a&gt;...&lt;/ocf&gt;</c>,
    /// reply <c>&lt;ocfr id="1" ok="1"&gt;&lt;v&gt;value&lt;/v&gt;...&lt;/ocfr&gt;</c> or <c>&lt;ocfr id="1" ok="0"&gt;&lt;err&gt;text&lt;/err&gt;&lt;/ocfr&gt;</c>.
    /// A null value or argument is written with nil="1"; a void result has no v.
    /// </summary>
    internal static class OcfProtocol
    {
        #region Constants

        public const string OpMeta = "meta";
        public const string OpSet = "set";
        public const string OpEval = "eval";

        /// <summary>
        /// Largest UDP payload over IPv4.
        /// </summary>
        public const int MaxDatagram = 65507;

        #endregion

        #region Messages

        public static XElement Request(int id, string op, string path, string member, IEnumerable<object> args)
        {
            var request = new XElement("ocf",
                new XAttribute("id", id.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("op", op),
                new XAttribute("path", path ?? string.Empty));
            if (member != null)
                request.Add(new XAttribute("member", member));
            if (args != null)
                foreach (var arg in args)
                    request.Add(ValueElement("a", Format(arg)));
            return request;
        }

        /// <summary>
        /// Arguments of a request, as text (null for nil).
        /// </summary>
        public static string[] Arguments(XElement request)
        {
            return request.Elements("a").Select(ReadValue).ToArray();
        }

        public static XElement Reply(string id)
        {
            return new XElement("ocfr", new XAttribute("id", id ?? string.Empty), new XAttribute("ok", "1"));
        }

        /// <summary>
        /// Reply carrying a result: nothing for void, one v per item of an enumerable that is not a
        /// string, one v otherwise.
        /// </summary>
        public static XElement Reply(string id, object result, bool isVoid)
        {
            var reply = Reply(id);
            if (isVoid)
                return reply;
            var items = result as IEnumerable;
            if (items != null && !(result is string))
            {
                foreach (var item in items)
                    reply.Add(ValueElement("v", Format(item)));
            }
            else
                reply.Add(ValueElement("v", Format(result)));
            return reply;
        }

        /// <summary>
        /// Error reply; characters XML cannot carry are left out of the message.
        /// </summary>
        public static XElement Error(string id, string message)
        {
            var text = new string((message ?? string.Empty).Where(XmlConvert.IsXmlChar).ToArray());
            return new XElement("ocfr", new XAttribute("id", id ?? string.Empty), new XAttribute("ok", "0"),
                new XElement("err", text));
        }

        public static bool IsError(XElement reply)
        {
            return (string)reply.Attribute("ok") != "1";
        }

        public static string ErrorText(XElement reply)
        {
            return (string)reply.Element("err") ?? "Unknown Ocf error";
        }

        /// <summary>
        /// Values of a reply, as text (null for nil).
        /// </summary>
        public static List<string> Values(XElement reply)
        {
            return reply.Elements("v").Select(ReadValue).ToList();
        }

        static XElement ValueElement(string name, string text)
        {
            return text == null ? new XElement(name, new XAttribute("nil", "1")) : new XElement(name, text);
        }

        static string ReadValue(XElement element)
        {
            return (string)element.Attribute("nil") == "1" ? null : element.Value;
        }

        #endregion

        #region Metadata

        public static XElement MetaDataReply(string id, IEnumerable<MetaDataMember> members)
        {
            var reply = Reply(id);
            foreach (var member in members)
            {
                reply.Add(new XElement("m", new XAttribute("name", member.Name), new XAttribute("kind", member.MemberType.ToString())));
            }
            return reply;
        }

        public static List<MetaDataMember> MetaData(XElement reply)
        {
            try
            {
                return reply.Elements("m").Select(m => new MetaDataMember(
                    (string)m.Attribute("name"),
                    (MemberType)Enum.Parse(typeof(MemberType), (string)m.Attribute("kind")))).ToList();
            }
            catch (Exception ex)
            {
                throw new OcfException("Malformed metadata reply: " + ex.Message, ex);
            }
        }

        #endregion

        #region Encoding

        public static byte[] Encode(XElement message)
        {
            // Entitize keeps \r, \n and \t of values and attributes as they are through parsing.
            var settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = false,
                NewLineHandling = NewLineHandling.Entitize,
                Encoding = new UTF8Encoding(false)
            };
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, settings))
                    message.WriteTo(writer);
                return stream.ToArray();
            }
        }

        public static XElement Decode(byte[] data, int count)
        {
            return XElement.Parse(Encoding.UTF8.GetString(data, 0, count), LoadOptions.PreserveWhitespace);
        }

        public static string Text(XElement message)
        {
            return message.ToString(SaveOptions.DisableFormatting);
        }

        #endregion

        #region Values

        /// <summary>
        /// Invariant-culture text of a value; doubles and floats round-trip.
        /// </summary>
        public static string Format(object value)
        {
            if (value == null)
                return null;
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float)
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Value of the given type from invariant-culture text; throws OcfException when the text
        /// does not convert.
        /// </summary>
        public static object Parse(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (text == null)
            {
                if (type.IsValueType && underlying == null)
                    throw new OcfException(String.Format("null is not a valid {0}", type.FullName));
                return null;
            }
            var target = underlying ?? type;
            if (target == typeof(string) || target == typeof(object))
                return text;

            var converter = TypeDescriptor.GetConverter(target);
            if (!converter.CanConvertFrom(typeof(string)))
                throw new OcfException(String.Format("{0} cannot be given as text", target.FullName));
            try
            {
                return converter.ConvertFromInvariantString(text);
            }
            catch (Exception ex)
            {
                throw new OcfException(String.Format("'{0}' is not a valid {1}", text, target.FullName), ex);
            }
        }

        #endregion
    }
}
