/*
 * Runs the Concept.Model rules against the test model in ModelTypes: naming in the element tree,
 * loading from an XmlDataStore with defaults and messages, subject-scoped saving, single and
 * multiple link resolution and diagnostics, factory offers and plugin loading. Each test builds
 * its own Plant or Cabinet. Load tests feed hand-written XML through Store, so their expected
 * values come from the ConceptDefaultValue attributes: Speed 1500.0, Enabled true, Title "Plant
 * A", Label "none". Tests that touch process-wide state, ConceptRegistry.Registry and
 * PluginClassManager, use Guid-made names or their own temp files. The class sits in the
 * "Concept.Model" xUnit collection, so xUnit does not run it in parallel with other classes of
 * that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Concept.Model;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Model
{
    /// <summary>The rules, branches and error paths the Concept.Model jobs rest on.</summary>
    [Collection("Concept.Model")]
    public class ModelRuleTests
    {
        /// <summary>
        /// Lets a test pass a literal XML document to ReadFrom or CreateObjectFromNode. The
        /// string's root element is the node that is read.
        /// </summary>
        static XmlDataStore Store(string xml)
        {
            return new XmlDataStore { Xml = xml };
        }

        #region Tree

        /// <summary>
        /// Name clashes are found without regard to case. Renaming the second motor to "m1" clashes
        /// with "M1", and the refused rename leaves "M2" in place. With "M1" taken,
        /// GenerateUniqueName is expected to give "M1_1". Find matches "m1" to "M1" as well.
        /// </summary>
        [Fact]
        public void DuplicateNameIsRefusedAndTheOldNameKept()
        {
            var plant = new Plant();
            var first = plant.Motors.AddNew<Motor>("M1");
            var second = plant.Motors.AddNew<Motor>("M2");

            Assert.Throws<ConceptException>(() => second.Name = "m1");
            Assert.Equal("M2", second.Name);
            Assert.Throws<ConceptException>(() => plant.Motors.AddNew<Motor>("M1"));
            Assert.Equal("M1_1", plant.Motors.GenerateUniqueName(null, "M1"));
            Assert.Same(first, plant.Find(@"Motors\m1"));
        }

        /// <summary>
        /// After a rename, lookup by the old name fails, and Path is built from the current names,
        /// starting with the root's "Plant".
        /// </summary>
        [Fact]
        public void RenamedListItemIsFoundUnderItsNewNameOnly()
        {
            var plant = new Plant();
            var motor = plant.Motors.AddNew<Motor>("M1");
            motor.Name = "Left";

            Assert.Same(motor, plant.Find(@"Motors\Left"));
            Assert.Null(plant.Find(@"Motors\M1"));
            Assert.Equal(@"Plant\Motors\Left", motor.Path);
        }

        /// <summary>
        /// Motors is a ConceptDynamicList&lt;Motor&gt;, so a Plant is refused with
        /// NotSupportedException and the list stays empty. CanAccept judges a factory by its type,
        /// and Pump passes because it derives from Motor.
        /// </summary>
        [Fact]
        public void DynamicListRefusesAnElementOfAnotherType()
        {
            var plant = new Plant();

            Assert.Throws<NotSupportedException>(() => plant.Motors.Add(new Plant()));
            Assert.Equal(0, plant.Motors.Count);
            Assert.False(plant.Motors.CanAccept(new ConceptFactory(typeof(Plant))));
            Assert.True(plant.Motors.CanAccept(new ConceptFactory(typeof(Pump))));
        }

        /// <summary>
        /// CopyTo starts writing at the given index. A and B land at indices 1 and 2, and index 0
        /// keeps its null. The non-generic ICollection.CopyTo behaves the same way, and copying
        /// leaves the list's Count at 1.
        /// </summary>
        [Fact]
        public void ListsCopyTheirItemsFromTheArrayIndexOnAndKeepThem()
        {
            var plant = new Plant();
            var a = (Motor)plant.Spares.AddNewElement("A");
            var b = (Motor)plant.Spares.AddNewElement("B");
            var spares = new Motor[3];
            plant.Spares.CopyTo(spares, 1);
            var motor = plant.Motors.AddNew<Motor>("M1");
            var motors = new object[2];
            ((System.Collections.ICollection)plant.Motors).CopyTo(motors, 1);

            Assert.Equal(new[] { null, a, b }, spares);
            Assert.Equal(new object[] { null, motor }, motors);
            Assert.Equal(1, plant.Motors.Count);
        }

        #endregion

        #region Load

        [Fact]
        public void MissingOrBadValuesLoadAsDefaultsWithAMessage()
        {
            // These values are set away from their defaults, so the asserts below show that
            // ReadFrom overwrites them with defaults rather than keeping them.
            var plant = new Plant();
            plant.MainMotor.Speed = 5;
            plant.MainMotor.Enabled = false;
            plant.Title = "old";
            var messages = new MessageCollection();

            // The XML holds only an unparsable Speed. Everything else is absent, including the
            // Drive link, so each missing or bad value is expected to fall back to its default and
            // add a message.
            plant.ReadFrom(Store("<Plant><MainMotor><Speed>fast</Speed></MainMotor></Plant>"), PluginClassManager.AllFactories, messages);

            Assert.Equal(1500.0, plant.MainMotor.Speed);
            Assert.True(plant.MainMotor.Enabled);
            Assert.Equal("Plant A", plant.Title);
            // The message for a bad value quotes the text it could not read. The message for a
            // missing value names the property, and for Enabled it also gives the default it used,
            // True.
            Assert.Contains(messages, m => m.Contains("'fast'"));
            Assert.Contains(messages, m => m.Contains("'Enabled'") && m.Contains("True"));
            Assert.Contains(messages, m => m.Contains("'Title'"));
            Assert.Contains(messages, m => m.Contains("Drive"));
        }

        [Fact]
        public void UnsetStringArrayIsSavedAsAnEmptyOne()
        {
            // Tags is never set, so it is still null when this plant is written.
            var store = new XmlDataStore();
            new Plant().WriteTo(store);
            var back = new Plant { Tags = new[] { "old" } };

            // Null is passed for the message collection, and the test expects ReadFrom to accept
            // it.
            back.ReadFrom(store, PluginClassManager.AllFactories, null);

            // The null array comes back as an empty array. It does not come back as null, and the
            // old {"old"} is gone.
            Assert.Empty(back.Tags);
        }

        [Fact]
        public void FileThatCannotBeReadGivesAMessageAndNoObject()
        {
            using (var folder = new TempFolder())
            {
                var messages = new MessageCollection();
                // A file that does not exist gives null and exactly one message.
                Assert.Null(ConceptModelUtils.CreateObjectFromFile(folder.File("none.xml"), PluginClassManager.AllFactories, messages));
                Assert.Single(messages);

                // The root element is never closed, so the text is not well-formed XML.
                File.WriteAllText(folder.File("bad.xml"), "<Component><Name>x</Name>");
                messages.Clear();
                var plant = new Plant { Title = "kept" };
                // The failed load must leave the object as it was, with Title still "kept", and
                // report exactly one "not xml-compatible" message.
                plant.LoadFromFile(folder.File("bad.xml"), PluginClassManager.AllFactories, messages);
                Assert.Equal("kept", plant.Title);
                Assert.Contains("not xml-compatible", Assert.Single(messages));

                // This file is well-formed but has no Factory element, so CreateObjectFromFile has
                // no factory to create the object with.
                File.WriteAllText(folder.File("nofactory.xml"), "<Component><Name>x</Name><Data/></Component>");
                messages.Clear();
                Assert.Null(ConceptModelUtils.CreateObjectFromFile(folder.File("nofactory.xml"), PluginClassManager.AllFactories, messages));
                Assert.Contains(messages, m => m.Contains("Could not find factory"));
            }
        }

        [Fact]
        public void ListItemOfUnknownFactoryIsLeftOutWithAMessage()
        {
            var plant = new Plant();
            var messages = new MessageCollection();

            // Count says 2. Item0 names a factory that is not registered and is skipped with a
            // message naming it. Item1 names Pump, which has no ConceptFactoryId, by its full type
            // name and loads with Stages 9. Only B is left.
            plant.Motors.ReadFrom(Store(
                "<Motors><Count>2</Count>" +
                "<Item0><Factory>No.Such.Motor</Factory><Name>A</Name><Data/></Item0>" +
                "<Item1><Factory>Concept.Tests.Model.Pump</Factory><Name>B</Name><Data><Stages>9</Stages></Data></Item1>" +
                "</Motors>"), PluginClassManager.AllFactories, messages);

            Assert.Equal("B", plant.Motors.Single().Name);
            Assert.Contains(messages, m => m.Contains("No.Such.Motor"));
        }

        [Fact]
        public void FactoryWhoseConstructorFailsIsReported()
        {
            // The Id comes from the ConceptFactoryId attribute. The exception thrown by
            // BrokenMotor's constructor is expected to reach the caller of CreateObject as a
            // ConceptException with ID 1000.
            var factory = new ConceptFactory(typeof(BrokenMotor));
            Assert.Equal("Concept.Tests.Broken", factory.Id);
            Assert.Equal(1000, Assert.Throws<ConceptException>(() => factory.CreateObject()).ID);

            // The factory is registered in a separate ConceptFactories that holds only it, so this
            // test leaves PluginClassManager.AllFactories unchanged.
            var factories = new ConceptFactories();
            factories.RegisterFactory(factory);
            var messages = new MessageCollection();
            // When the constructor fails, CreateObjectFromNode is expected to return null and
            // record "Could not create object" rather than throw.
            Assert.Null(ConceptModelUtils.CreateObjectFromNode(Store("<Component><Factory>Concept.Tests.Broken</Factory><Name>x</Name><Data/></Component>"), factories, messages));
            Assert.Contains(messages, m => m.Contains("Could not create object"));
        }

        #endregion

        #region Subjects

        [Fact]
        public void SubjectIsNotReadBeforeTheDefaultSubject()
        {
            var plant = new Plant();
            plant.MainMotor.Label = "north";
            var store = new XmlDataStore();
            // Only the "Settings" subject is written, so the store holds Label and none of the
            // default-subject values.
            plant.WriteTo(store, "Settings");

            var fresh = new Plant();
            var messages = new MessageCollection();
            // The subject is read into a fresh Plant whose default subject was never loaded. Label
            // keeps its default "none", and every message says so.
            fresh.ReadFrom(store, PluginClassManager.AllFactories, messages, "Settings");

            Assert.Equal("none", fresh.MainMotor.Label);
            Assert.NotEmpty(messages);
            Assert.All(messages, m => Assert.Contains("default subject must be loaded", m));
        }

        [Fact]
        public void SubjectEnabledComponentSavesAChildOnlyUnderItsSubject()
        {
            // Cabinet overrides IsSubjectEnabled. Fan is written only with the default subject,
            // and Relay, declared under "Wiring", only with that subject.
            var cabinet = new Cabinet();
            cabinet.Relay.Speed = 7;
            var plain = new XmlDataStore();
            var wiring = new XmlDataStore();
            cabinet.WriteTo(plain);
            cabinet.WriteTo(wiring, "Wiring");

            Assert.True(plain.HasItem("Fan"));
            Assert.False(plain.HasItem("Relay"));
            Assert.True(wiring.HasItem("Relay"));
            Assert.False(wiring.HasItem("Fan"));

            var back = new Cabinet();
            var messages = new MessageCollection();
            // The default subject is read before "Wiring", which keeps the order the previous test
            // requires. No messages appear, and Relay gets its Speed of 7 back.
            back.ReadFrom(plain, PluginClassManager.AllFactories, messages);
            back.ReadFrom(wiring, PluginClassManager.AllFactories, messages, "Wiring");
            Assert.Empty(messages);
            Assert.Equal(7, back.Relay.Speed);
        }

        #endregion

        #region Links

        [Fact]
        public void SingleLinkToAMissingPathIsBroken()
        {
            var plant = new Plant();
            // The leading ".\" makes the path relative to the plant, the link's owner.
            plant.Drive.LinkPath = @".\Motors\Nope";

            Assert.Null(plant.Drive.Reference);
            Assert.False(plant.Drive.ValidReference);
            Assert.Equal(ConceptLinkDiagnostic.Error, plant.Drive.LinkDiagnostic);
            Assert.Contains(@".\Motors\Nope", plant.Drive.DiagnosticText);
            // An unresolved path is shown between question marks.
            Assert.Equal(@"?.\Motors\Nope?", plant.Drive.DisplayValue);
            Assert.Throws<ConceptException>(() => plant.Drive.CheckedReference);

            // The ".\Spares" path resolves to a ConceptStaticList, which is not a Motor, so the
            // link is still expected to be in error.
            plant.Drive.LinkPath = @".\Spares";
            Assert.False(plant.Drive.ValidReference);
            Assert.Equal(ConceptLinkDiagnostic.Error, plant.Drive.LinkDiagnostic);
        }

        [Fact]
        public void UndefinedSingleLinkWarnsOnlyWhenMandatory()
        {
            var plant = new Plant();
            // A fresh link with no path reports Warning, so links are mandatory by default, and
            // Information once Mandatory is cleared.
            Assert.Equal(ConceptLinkDiagnostic.Warning, plant.Drive.LinkDiagnostic);
            plant.Drive.Mandatory = false;
            Assert.Equal(ConceptLinkDiagnostic.Information, plant.Drive.LinkDiagnostic);
        }

        [Fact]
        public void RenamedTargetBreaksTheLinkUnlessTheLinkFollowsIt()
        {
            var plant = new Plant();
            var motor = plant.Motors.AddNew<Motor>("M1");
            plant.Drive.Reference = motor;
            plant.Standby.AddReference(motor);

            // Both links still hold the old path ".\Motors\M1", so neither resolves after the
            // rename.
            motor.Name = "M2";
            Assert.Null(plant.Drive.Reference);
            Assert.Equal(ConceptLinkDiagnostic.Error, plant.Standby.LinkDiagnostic);

            plant.Drive.Reference = motor;
            // With ElementLinked set, the link rewrites its own path when the target is renamed,
            // so it still resolves after the rename to M3.
            plant.Drive.ElementLinked = true;
            motor.Name = "M3";
            Assert.Equal(@".\Motors\M3", plant.Drive.LinkPath);
            Assert.Same(motor, plant.Drive.Reference);
        }

        [Fact]
        public void UnregisteredReferentialReleasesTheLinksNamingIt()
        {
            // The Guid makes the referential name unique, because the registry is shared by the
            // whole process.
            string name = "Catalogue" + Guid.NewGuid().ToString("N");
            var catalogue = new Plant { Name = name };
            catalogue.Motors.AddNew<Motor>("C1");
            ConceptRegistry.Registry.RegisterReferential(catalogue);
            var plant = new Plant();
            plant.Drive.Referentials = new[] { name };
            // A leading "\" makes the path start from the referential named in Referentials, not
            // from the owner.
            plant.Drive.LinkPath = @"\" + name + @"\Motors\C1";
            Assert.NotNull(plant.Drive.Reference);

            ConceptRegistry.Registry.UnregisterReferential(catalogue);
            Assert.Null(ConceptRegistry.Registry.FindReferentialByName(name));
            Assert.Null(plant.Drive.Reference);

            // The link keeps its path and resolves again once a new referential of the same name
            // is registered. It then gives the replacement's C1, not the released object.
            var replacement = new Plant { Name = name };
            var c1 = replacement.Motors.AddNew<Motor>("C1");
            ConceptRegistry.Registry.RegisterReferential(replacement);
            Assert.Same(c1, plant.Drive.Reference);
            // The replacement is unregistered so that it does not stay in the shared registry for
            // other tests.
            ConceptRegistry.Registry.UnregisterReferential(replacement);
        }

        [Fact]
        public void MultipleLinkWithABrokenPathIsInvalidAndKeepsTheGoodOnes()
        {
            var plant = new Plant();
            // Each path resolves on its own. The good path still yields MainMotor, but one broken
            // path is enough to make the whole link an error.
            plant.Standby.LinkPaths = new[] { @".\MainMotor", @".\Motors\Nope" };

            Assert.Equal(new[] { plant.MainMotor }, plant.Standby.References);
            Assert.Equal(ConceptLinkDiagnostic.Error, plant.Standby.LinkDiagnostic);
            Assert.Contains(@".\Motors\Nope", plant.Standby.DiagnosticText);
            Assert.False(plant.Standby.AllReferencesValid);
            Assert.Throws<ConceptException>(() => plant.Standby.CheckedReferences);
            // The display lists each entry: a resolved element by its name, a broken path between
            // question marks.
            Assert.Equal(@"MainMotor, ?.\Motors\Nope?", plant.Standby.DisplayValue);
        }

        [Fact]
        public void MultipleLinkReplacesItsPathsAndFollowsARenameAtTheTargetsOwnPath()
        {
            var plant = new Plant();
            var m1 = plant.Motors.AddNew<Motor>("M1");
            plant.Standby.AddReference(plant.MainMotor);
            // Setting References replaces the existing paths, so MainMotor is dropped and only M1
            // remains.
            plant.Standby.References = new[] { m1 };
            Assert.Equal(new[] { @".\Motors\M1" }, plant.Standby.LinkPaths);

            plant.Standby.ElementLinked = true;
            // The broken path is kept at index 0. The rename below rewrites only M1's own entry,
            // in place.
            plant.Standby.LinkPaths = new[] { @".\Motors\Nope", @".\Motors\M1" };
            Assert.Equal(new[] { m1 }, plant.Standby.References);
            m1.Name = "M2";
            Assert.Equal(new[] { @".\Motors\Nope", @".\Motors\M2" }, plant.Standby.LinkPaths);
        }

        [Fact]
        public void LinksMadeAndDisposedOnSeveralThreadsLeaveTheRegistryWhole()
        {
            Exception failure = null;
            // Four threads each create and dispose 300 links, 1200 in all, at the same time. An
            // exception thrown on any of them is stored in failure.
            var threads = Enumerable.Range(0, 4).Select(n => new Thread(() =>
            {
                try
                {
                    for (var i = 0; i < 300; i++)
                        new ConceptSingleLink<Motor>().Dispose(true);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            })).ToList();
            threads.ForEach(thread => thread.Start());
            // The threads are joined before the assert, so every thread has finished by the time
            // failure is checked.
            threads.ForEach(thread => thread.Join());
            Assert.Null(failure);
        }

        [Fact]
        public void MultipleLinkReportsItsCountLimits()
        {
            var plant = new Plant();
            var link = plant.Standby;
            // With no count limits, an empty link reports only Information.
            Assert.Equal(ConceptLinkDiagnostic.Information, link.LinkDiagnostic);

            link.MinCount = 2;
            // With MinCount 2, the link holds 0 elements and then 1, so both checks report Warning
            // and CheckedReferences throws. A second element brings it to Ok.
            Assert.Equal(ConceptLinkDiagnostic.Warning, link.LinkDiagnostic);
            link.AddReference(plant.MainMotor);
            Assert.Equal(ConceptLinkDiagnostic.Warning, link.LinkDiagnostic);
            Assert.Throws<ConceptException>(() => link.CheckedReferences);
            link.AddReference(plant.Motors.AddNew<Motor>("M1"));
            Assert.Equal(ConceptLinkDiagnostic.Ok, link.LinkDiagnostic);

            // With MaxCount 2, a third element gives a Warning that states the limit as "more than
            // 2".
            link.MaxCount = 2;
            link.AddReference(plant.Motors.AddNew<Motor>("M2"));
            Assert.Equal(ConceptLinkDiagnostic.Warning, link.LinkDiagnostic);
            Assert.Contains("more than 2", link.DiagnosticText);
        }

        [Fact]
        public void MultipleLinkRefusesElementsItCannotHoldOrDoesNotHold()
        {
            var plant = new Plant();

            // Spares is not a Motor, so the link refuses it. Removing MainMotor before it was
            // added throws, because the link does not hold it.
            Assert.Throws<NotSupportedException>(() => plant.Standby.AddReference(plant.Spares));
            Assert.Throws<NotSupportedException>(() => plant.Standby.RemoveReference(plant.MainMotor));
            plant.Standby.AddReference(plant.MainMotor);
            plant.Standby.RemoveReference(plant.MainMotor);
            Assert.Empty(plant.Standby.LinkPaths);
        }

        #endregion

        #region Factories and plugins

        [Fact]
        public void FactoriesOfferedToAListAreTheVisibleTypesItAcceptsAndItsFilterKeeps()
        {
            var plant = new Plant();
            // ConceptElement is passed as the base type. The offer is expected to include Pump, a
            // visible Motor type, but not Plant, which the list does not accept.
            var offered = ConceptModelUtils.AllAcceptedConceptFactories(plant.Motors, typeof(ConceptElement));
            Assert.Contains(offered, factory => factory.Type == typeof(Pump));
            Assert.DoesNotContain(offered, factory => factory.Type == typeof(Plant));

            // The filter compares exact types, so it drops Pump but keeps Motor even though Pump
            // derives from Motor.
            plant.Motors.Filter += (sender, e) => e.Accept = e.Item.Type != typeof(Pump);
            offered = ConceptModelUtils.AllAcceptedConceptFactories(plant.Motors, typeof(ConceptElement));
            Assert.DoesNotContain(offered, factory => factory.Type == typeof(Pump));
            Assert.Contains(offered, factory => factory.Type == typeof(Motor));
        }

        [Fact]
        public void PluginFileThatIsNoAssemblyIsRecordedAsFailed()
        {
            using (var folder = new TempFolder())
            {
                string file = folder.File("NotAPlugin.dll");
                // The file has a .dll name but holds plain text, so it cannot load as an assembly.
                File.WriteAllText(file, "not an assembly");

                // No collector: with one, the failure is also logged to ApplicationDataPath,
                // which is empty in a test host (no entry assembly).
                PluginClassManager.LoadAssembly(file, null);

                // The failure is looked up by the full path of the file. That path is expected to
                // map to a null assembly rather than be missing from the map.
                Assert.NotNull(PluginClassManager.GetDiagnosticFor(Path.GetFullPath(file)));
                Assert.Null(PluginClassManager.FilePathToAssembly[Path.GetFullPath(file)]);
            }
        }

        [Fact]
        public void DefaultElementImagesSitWhereTheirPackUriPoints()
        {
            // Concept.Model.Wpf falls back to pack://application:,,,/Concept.Model;component/Images/ConceptElement16x16.png
            // (and 32x32): WPF reads such a URI from the named assembly's <name>.g.resources, under the lower-cased path.
            var assembly = typeof(ConceptElement).Assembly;
            // Reads the assembly's "<name>.g.resources" resource directly and checks the
            // lower-cased image keys.
            using (var reader = new System.Resources.ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
            {
                var keys = reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string)entry.Key).ToList();
                Assert.Contains("images/conceptelement16x16.png", keys);
                Assert.Contains("images/conceptelement32x32.png", keys);
            }
        }

        #endregion
    }
}
