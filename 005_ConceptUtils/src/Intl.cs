/*
 * Serves as the single static entry point to translated texts. Every lookup passes a dotted item
 * code and an English default to one shared IntlDictionnary. The string properties look up their
 * text again on each call. The IntlText properties create one object on first access and return it
 * after that. Format wraps string.Format: if the translated text's placeholders do not match the
 * arguments, it writes a diagnostic and returns the text unformatted instead of throwing.
 */
using System;


namespace Concept.Utils
{
    public static class Intl
    {
        public static string IntlFileExtension = ".intl";
        private static IntlText _add;
        private static IntlText _clear;
        private static IntlText _remove;
        private static IntlText _up;
        private static IntlText _clone;

        private static IntlText _insertBefore;
        private static IntlText _insertAfter;
        private static IntlText _down;
        /// <summary>
        /// Created once in the static constructor; every caller shares this dictionary.
        /// </summary>
        private static readonly IntlDictionnary _dictionnary;

        static Intl()
        {

            _dictionnary = new IntlDictionnary();
        }

        public static IntlDictionnary Dictionnary
        {
            get { return _dictionnary; }
        }

        /// <summary>
        /// Returns the Text for the element located at <paramref name="itemCode"/>
        /// If the dictionnary has been changed, it will return that Text else 
        /// <paramref name="defaultText"/>
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="defaultText"></param>
        /// <returns>Text for the element</returns>
        public static string Text(string itemCode, string defaultText)
        {
            return Dictionnary.Translate(itemCode, defaultText);
        }

        public static string TextLine(string itemCode, string defaultText)
        {
            // The line break is added after translation, so translated texts do not carry one.
            return Dictionnary.Translate(itemCode, defaultText) + Environment.NewLine;
        }

        /// <summary>
        /// Returns the Text for the element located at "<param name="itemCode"/>" with placeholders 
        /// replaced by <param name="args"/>
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="defaultText"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string Format(string itemCode, string defaultText, params object[] args)
        {
            // With no arguments no formatting happens, so a text containing braces is returned as
            // is instead of throwing.
            if (args.Length == 0)
                return Text(itemCode, defaultText);
           
            try
            {
                // Example: a text "{0} of {1}" with one argument throws FormatException, which the
                // handler below turns into a diagnostic and the unformatted text.
                return string.Format(Text(itemCode, defaultText), args);
            } catch (FormatException)
            {
                // The text is translated again both for the message and for the return value.
                ConceptUtilsUtils.WriteDiagnostic(string.Format("FormatException in Intl on key '{0}' with text '{1}'. Only {2} args available.", itemCode, Text(itemCode, defaultText), args.Length));
                return Text(itemCode, defaultText);
            }
        }

        public static string FormatLine(string itemCode, string defaultText, params object[] args)
        {
            return Format(itemCode, defaultText, args) + Environment.NewLine;
        }

        #region texts for Forms

        public static string OK
        {
            get { return Text("Concept.Utils.Intl.Ok", "OK"); }
        }

        public static string Cancel
        {
            get { return Text("Concept.Utils.Intl.Cancel", "Cancel"); }
        }

        public static string Help
        {
            get { return Text("Concept.Utils.Intl.Help", "Help"); }
        }

        public static string Help_(string underlineMark)
        {
            // The mark is put in front of the translated word. Example: "&" with the default text
            // gives "&Help".
            return string.Format(Text("Concept.Utils.Intl.Help_", "{0}Help"), underlineMark);
        }

        public static string Close
        {
            get { return Text("Concept.Utils.Intl.Close", "Close"); }
        }

        public static string Abort
        {
            get { return Text("Concept.Utils.Intl.Abort", "Abort"); }
        }

        public static string Abort_(string underlineMark)
        {
            return string.Format(Text("Concept.Utils.Intl.Abort_", "{0}Abort"), underlineMark);
        }

        public static string Retry
        {
            get { return Text("Concept.Utils.Intl.Retry", "Retry"); }
        }

        public static string Retry_(string underlineMark)
        {
            return string.Format(Text("Concept.Utils.Intl.Retry_", "{0}Retry"), underlineMark);
        }

        public static string Ignore
        {
            get { return Text("Concept.Utils.Intl.Ignore", "Ignore"); }
        }

        public static string Ignore_(string underlineMark)
        {
            // This key is "Concept.Utils.Ignore_", without the "Intl" segment the other keys have.
            // A dictionary entry must use exactly this code.
            return string.Format(Text("Concept.Utils.Ignore_", "{0}Ignore"), underlineMark);
        }

        public static string Yes
        {
            get { return Text("Concept.Utils.Intl.Yes", "Yes"); }
        }

        public static string Yes_(string underlineMark)
        {
            return string.Format(Text("Concept.Utils.Intl.Yes_", "{0}Yes"), underlineMark);
        }

        public static string No
        {
            get { return Text("Concept.Utils.Intl.No", "No"); }
        }

        public static string No_(string underlineMark)
        {
            return string.Format(Text("Concept.Utils.Intl.No_", "{0}No"), underlineMark);
        }

        public static string Information
        {
            get { return Text("Concept.Utils.Intl.Information", "Information"); }
        }

        public static string Confirmation
        {
            get { return Text("Concept.Utils.Intl.Confirmation", "Confirmation"); }
        }

        public static string Warning
        {
            get { return Text("Concept.Utils.Intl.Warning", "Warning"); }
        }

        public static string Error
        {
            get { return Text("Concept.Utils.Intl.Error", "Error"); }
        }

        #endregion

        public static IntlText Add
        {
            get
            {
                // Created on first access; unlike the string properties, later calls return this
                // same instance.
                if (_add == null)
                    _add = new IntlText("Concept.Utils.Intl.Add", "Add");
                return _add;
            }
        }

        public static IntlText Clear
        {
            get
            {
                if (_clear == null)
                    _clear = new IntlText("Concept.Utils.Intl.Clear", "Clear");
                return _clear;
            }
        }

        public static IntlText Remove
        {
            get
            {
                if (_remove == null)
                    _remove = new IntlText("Concept.Utils.Intl.Remove", "Remove");
                return _remove;
            }
        }

        public static IntlText Clone
        {
            get
            {
                if (_clone == null)
                    _clone = new IntlText("Concept.Utils.Intl.Clone", "Clone");
                return _clone;
            }
        }

        public static IntlText InsertBefore
        {
            get
            {
                if (_insertBefore == null)
                    _insertBefore = new IntlText("Concept.Utils.Intl.InsertBefore", "Insert before");
                return _insertBefore;
            }
        }

        public static IntlText InsertAfter
        {
            get
            {
                if (_insertAfter == null)
                    _insertAfter = new IntlText("Concept.Utils.Intl.InsertAfter", "Insert after");
                return _insertAfter;
            }
        }

        public static IntlText Up
        {
            get
            {
                if (_up == null)
                    _up = new IntlText("Concept.Utils.Intl.Up", "Up");
                return _up;
            }
        }

        public static IntlText Down
        {
            get
            {
                if (_down == null)
                    _down = new IntlText("Concept.Utils.Intl.Down", "Down");
                return _down;
            }
        }
    }
}
