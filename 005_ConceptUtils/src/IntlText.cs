/*
 * Wraps a translatable text so it can be kept now and turned into the selected language's string
 * later, each time ToString runs.
 */
using System.ComponentModel;

namespace Concept.Utils
{
    [TypeConverter(typeof(IntlTextConverter))]
    public class IntlText
    {
        #region public Nethods

        public IntlText(string itemCode, string defaultText, params object[] args)
        {
            // DefaultText holds the text already formatted with args, while ToString formats again
            // from ItemCode so the current language is used.
            DefaultText = Intl.Format(itemCode, defaultText, args);
            ItemCode = itemCode;
            Args = args;

        }

        public IntlText(string itemCode, string defaultText)
        {
            Args = null;
            ItemCode = itemCode;
            DefaultText = defaultText;
        }

        public IntlText(string defaultText)
        {
            // Without an item code, ToString returns this text unchanged and it is never
            // translated.
            ItemCode = null;
            DefaultText = defaultText;
        }

        #endregion

        #region Public Properties

        public string ItemCode { get; private set; }

        public string DefaultText { get; private set; }

        public object[] Args { get; private set; }

        #endregion

        public override string ToString()
        {
            if (ItemCode != null)
            {
                if (Args != null)
                    return Intl.Format(ItemCode, DefaultText, Args);
                return Intl.Text(ItemCode, DefaultText);
            }
            return DefaultText;
        }

        private static IntlText _empty;

        public static IntlText Empty
        {
            get
            {
                // One shared instance is created on first use.
                if (_empty == null)
                    _empty = new IntlText(string.Empty);
                return _empty;
            }
        }

        public static explicit operator string(IntlText text) { return text.ToString(); }
        /// <summary>
        /// Lets a plain string be used where an IntlText is expected; such a value has no item code
        /// and is shown as given.
        /// </summary>
        public static implicit operator IntlText(string text) { return new IntlText(text); }

    }

}
