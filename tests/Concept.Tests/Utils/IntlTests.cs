/*
 * Tests for the translation dictionary. Each test writes .intl files into a temporary folder and
 * then looks texts up by language code, through the shared Intl.Dictionnary or a fresh
 * IntlDictionnary. A file holds "#Language" lines that map a name to a code, "#Import" lines that
 * pull in other files, and "CODE!key=text" entries. Problems are collected in a MessageCollection
 * rather than thrown. The first test changes the shared selected language, which is written to
 * user preferences, so it restores the previous value and joins the "UserPreference" collection so
 * it does not run at the same time as other tests of that state.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    /// <summary>
    /// The selected language is written to the user preferences.
    /// </summary>
    [Collection("UserPreference")]
    public class IntlTests
    {
        /// <summary>
        /// Joins the lines with Environment.NewLine and writes them as UTF-16 (Encoding.Unicode),
        /// so these tests rely on the loader reading that encoding. It returns the full path from
        /// folder.File.
        /// </summary>
        private static string WriteIntlFile(TempFolder folder, string name, params string[] lines)
        {
            var file = folder.File(name);
            File.WriteAllText(file, string.Join(Environment.NewLine, lines), Encoding.Unicode);
            return file;
        }

        [Fact]
        public void TranslationsFromFileFollowTheSelectedLanguage()
        {
            using (var folder = new TempFolder())
            {
                // The German value is unquoted and the French one is quoted, yet both read back
                // without quotes. The leading comment line adds no message.
                var file = WriteIntlFile(folder, "texts.intl",
                    "// test dictionary",
                    "#Language \"Deutsch\"=\"TDE\"",
                    "#Language \"Francais\"=\"TFR\"",
                    "TDE!Tests.Intl.Hello=Hallo {0}",
                    "TFR!Tests.Intl.Hello=\"Bonjour {0}\"");
                // Counts SelectedLanguageChanged events. The two assignments below are expected to
                // raise it exactly twice.
                var changes = 0;
                EventHandler onChange = (sender, e) => changes++;
                Intl.Dictionnary.SelectedLanguageChanged.Event += onChange;
                // Saved so the finally block can put back the shared static selection and the
                // stored preference.
                var previous = Intl.Dictionnary.SelectedLanguageCode;
                try
                {
                    var messages = new MessageCollection();
                    Intl.Dictionnary.AppendFromFile(file, messages);
                    Assert.Empty(messages);
                    Assert.Equal("Deutsch", Intl.Dictionnary.GetLanguageName("TDE"));
                    // The IntlText is built before either language is selected, yet its ToString
                    // follows the later selection, so the lookup happens when the text is read,
                    // not when it is created.
                    var text = new IntlText("Tests.Intl.Hello", "Hello {0}", "Ann");

                    Intl.Dictionnary.SelectedLanguageCode = "TDE";
                    Assert.Equal("Hallo Ann", text.ToString());
                    Intl.Dictionnary.SelectedLanguageCode = "TFR";
                    Assert.Equal("Bonjour Ann", Intl.Format("Tests.Intl.Hello", "Hello {0}", "Ann"));
                    // A key that is in no loaded file falls back to the default text passed in.
                    Assert.Equal("Untranslated", Intl.Text("Tests.Intl.Other", "Untranslated"));
                    Assert.Equal(2, changes);

                    // A fresh instance does not share the static selection.
                    // GetLastSelectedLanguageCode reads back the code last written to preferences,
                    // here "TFR".
                    var restarted = new IntlDictionnary();
                    restarted.GetLastSelectedLanguageCode();
                    Assert.Equal("TFR", restarted.SelectedLanguageCode);
                }
                finally
                {
                    Intl.Dictionnary.SelectedLanguageCode = previous;
                    Intl.Dictionnary.SelectedLanguageChanged.Event -= onChange;
                }
            }
        }

        [Fact]
        public void ImportedFileAndDefaultLanguageFillMissingTexts()
        {
            using (var folder = new TempFolder())
            {
                WriteIntlFile(folder, "base.intl",
                    "#Language \"English\"=\"EN\"",
                    "EN!Tests.Intl.Save=Save",
                    "EN!Tests.Intl.Open=Open");
                // The language name "Default" sets DefaultLanguageCode to EN, and the EN texts
                // come from the imported base.intl.
                var file = WriteIntlFile(folder, "main.intl",
                    "#Import \"base.intl\"",
                    "#Language \"Default\"=\"EN\"",
                    "#Language \"Italiano\"=\"IT\"",
                    "IT!Tests.Intl.Open=Apri");
                var dictionnary = new IntlDictionnary();
                var messages = new MessageCollection();

                dictionnary.LoadFromFile(file, messages);

                Assert.Empty(messages);
                Assert.Equal("EN", dictionnary.DefaultLanguageCode);
                Assert.Equal("Apri", dictionnary.Translate("IT", "Tests.Intl.Open", "?"));
                // Save has no IT entry, so it falls back to the default language EN before the "?"
                // default is used.
                Assert.Equal("Save", dictionnary.Translate("IT", "Tests.Intl.Save", "?"));
                // ImportedFiles holds main.intl itself plus base.intl.
                Assert.Equal(2, dictionnary.ImportedFiles.Count);
            }
        }

        [Fact]
        public void MissingFileAndBadLinesAreReported()
        {
            using (var folder = new TempFolder())
            {
                // Three faulty lines: one with no '=' separator, one unknown command, and an
                // import of a file that does not exist. Each yields one message in line order, and
                // loading goes on after each.
                var file = WriteIntlFile(folder, "bad.intl",
                    "no separator here",
                    "#Unknown command",
                    "#Import \"absent.intl\"");
                var dictionnary = new IntlDictionnary();
                var messages = new MessageCollection();

                dictionnary.LoadFromFile(file, messages);
                // Appending from a file that does not exist adds a fourth message instead of
                // throwing.
                dictionnary.AppendFromFile(folder.File("nothing.intl"), messages);

                Assert.Equal(4, messages.Count);
                Assert.Contains("no separator here", messages[0]);
                Assert.Contains("#Unknown command", messages[1]);
                Assert.Contains("absent.intl", messages[2]);
                Assert.Contains("nothing.intl", messages[3]);
            }
        }

        [Fact]
        public void FilesThatImportEachOtherAreReadOnceWithAMessage()
        {
            using (var folder = new TempFolder())
            {
                // b.intl imports a.intl back, so the import chain loops. The repeated import of
                // a.intl is refused with a single message, and the entries of both files still
                // load.
                WriteIntlFile(folder, "b.intl", "#Import \"a.intl\"", "#Language \"English\"=\"EN\"", "EN!Tests.Intl.B=B");
                // The EN entry here is valid because the import above runs first and declares EN.
                var file = WriteIntlFile(folder, "a.intl", "#Import \"b.intl\"", "EN!Tests.Intl.A=A");
                var dictionnary = new IntlDictionnary();
                var messages = new MessageCollection();

                dictionnary.LoadFromFile(file, messages);

                Assert.Single(messages);
                Assert.Contains("a.intl", messages[0]);
                Assert.Equal("B", dictionnary.Translate("EN", "Tests.Intl.B", "?"));
                Assert.Equal("A", dictionnary.Translate("EN", "Tests.Intl.A", "?"));
            }
        }

        [Fact]
        public void FormatWithTooFewArgumentsGivesTheTextUnformatted()
        {
            // Only one argument is given for two placeholders, and the text comes back unchanged
            // instead of an error.
            Assert.Equal("{0} of {1}", Intl.Format("Tests.Intl.Unknown", "{0} of {1}", 1));
        }

        [Fact]
        public void IntlTextConvertsFromAndToString()
        {
            // IntlText has a TypeConverter, so a plain string converts to an IntlText and back to
            // the same string.
            var converter = TypeDescriptor.GetConverter(typeof(IntlText));

            var text = (IntlText)converter.ConvertFrom("Plain");

            Assert.Equal("Plain", text.ToString());
            Assert.Equal("Plain", converter.ConvertToString(text));
        }
    }
}
