/*
 * Runs one test for each job of the model library: building a tree with defaults and attributes,
 * saving to XML and creating it back, subject-based saving, single and multiple links and links
 * across roots. It also compiles a plugin assembly and creates its type through the factories. The
 * model types come from ModelTypes and the temp folders from TempFolder. Some steps use the static
 * registry and PluginClassManager, so the class shares a collection with the other Model tests.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Concept.Model;
using Concept.Utils;
using Microsoft.CSharp;
using Xunit;

namespace Concept.Tests.Model
{
    /// <summary>
    /// One test per job of Concept.Model. Links, the registry and the plugin manager are static,
    /// so every Model test class runs in one collection.
    /// </summary>
    [Collection("Concept.Model")]
    public class ModelJobTests
    {
        [Fact]
        public void TreeOfContainersListsAndComponentsWithDefaultsAndAttributes()
        {
            var plant = new Plant();
            // The pump is added to a dynamic list. The spare comes from a static list, which
            // creates a Motor by name.
            var pump = plant.Motors.AddNew<Pump>("P1");
            var spare = plant.Spares.AddNewElement("Spare");

            // These values come from the ConceptDefaultValue attributes, not from code in
            // constructors.
            Assert.Equal(1500.0, plant.MainMotor.Speed);
            Assert.Equal("none", plant.MainMotor.Label);
            Assert.Equal(3, pump.Stages);
            Assert.Equal("Plant A", plant.Title);
            Assert.Equal("Motor", new Motor().Name);
            // Reads the category from ConceptCategory on Motor, which Pump inherits.
            Assert.Equal("Drives", ConceptModelUtils.GetAttributeCategory(typeof(Pump)).ToString());
            // Path starts at the root's name ("Plant"), while Find takes a path relative to the
            // object it is called on.
            Assert.Equal(@"Plant\Motors\P1", pump.Path);
            Assert.Same(pump, plant.Find(@"Motors\P1"));
            Assert.Same(spare, plant.Find(@"Spares\Spare"));
            Assert.Same(plant, spare.RootContainer);
        }

        [Fact]
        public void ModelSavedToXmlFileIsCreatedBackFromIt()
        {
            var plant = new Plant { Title = "Line 2", Tags = new[] { "a", "b" }, Notes = new List<string> { "n" } };
            plant.MainMotor.Speed = 900;
            plant.Motors.AddNew<Pump>("P1").Stages = 5;
            plant.Motors.AddNew<Motor>("M2").Enabled = false;
            plant.Spares.AddNewElement("Spare");

            using (var folder = new TempFolder())
            {
                // Only the temp folder itself exists, so this save also has to create "sub".
                string file = folder.File(@"sub/plant.xml");
                ConceptModelUtils.SaveObjectToFile(plant, file);
                var messages = new MessageCollection();
                // Objects are created from the stored type names through AllFactories; any load
                // problem goes into messages.
                var back = (Plant)ConceptModelUtils.CreateObjectFromFile(file, PluginClassManager.AllFactories, messages);

                Assert.Empty(messages);
                Assert.Equal("Line 2", back.Title);
                Assert.Equal(new[] { "a", "b" }, back.Tags);
                Assert.Equal(new[] { "n" }, back.Notes);
                Assert.Equal(900, back.MainMotor.Speed);
                // The element comes back as a Pump, not a Motor, so the stored type is kept per
                // element.
                Assert.Equal(5, Assert.IsType<Pump>(back.Motors[0]).Stages);
                Assert.False(back.Motors[1].Enabled);
                Assert.Equal("Spare", back.Spares[0].Name);
            }
        }

        [Fact]
        public void SubjectIsSavedAndLoadedApartFromTheDefaultSubject()
        {
            var plant = new Plant();
            plant.MainMotor.Speed = 900;
            plant.MainMotor.Label = "north";
            plant.Motors.AddNew<Motor>("M1").Label = "east";

            using (var folder = new TempFolder())
            {
                // The default save leaves out Label, which is declared under "Settings".
                plant.SaveToFile(folder.File("plant.xml"));
                // The "Settings" save writes only members of that subject: it holds Label but not
                // Speed.
                plant.SaveToFile(folder.File("settings.xml"), "Settings");
                string plain = File.ReadAllText(folder.File("plant.xml"));
                string settings = File.ReadAllText(folder.File("settings.xml"));
                Assert.DoesNotContain("north", plain);
                Assert.Contains("north", settings);
                Assert.DoesNotContain("Speed", settings);

                var back = new Plant();
                var messages = new MessageCollection();
                // After the plain file, Label keeps its default "none".
                back.LoadFromFile(folder.File("plant.xml"), PluginClassManager.AllFactories, messages);
                Assert.Equal("none", back.MainMotor.Label);
                // Loading the second file into the same object adds to it: Speed stays from the
                // first file and the labels come from this one.
                back.LoadFromFile(folder.File("settings.xml"), PluginClassManager.AllFactories, messages, "Settings");

                Assert.Empty(messages);
                Assert.Equal(900, back.MainMotor.Speed);
                Assert.Equal("north", back.MainMotor.Label);
                Assert.Equal("east", back.Motors[0].Label);
            }
        }

        [Fact]
        public void SingleLinkStoresARelativePathAndResolvesItAfterLoad()
        {
            var plant = new Plant();
            plant.Drive.Reference = plant.Motors.AddNew<Motor>("M1");
            // The path is relative to the plant: ".\" followed by the path from the plant to M1.
            Assert.Equal(@".\Motors\M1", plant.Drive.LinkPath);

            var store = new XmlDataStore();
            plant.WriteTo(store);
            var back = new Plant();
            // The null argument is passed where the other loads pass a MessageCollection.
            back.ReadFrom(store, PluginClassManager.AllFactories, null);

            // The link resolves to the new tree's motor, not to the one it was saved from.
            Assert.Same(back.Motors[0], back.Drive.Reference);
            Assert.Equal(ConceptLinkDiagnostic.Ok, back.Drive.LinkDiagnostic);
        }

        [Fact]
        public void MultipleLinkStoresPathsAndResolvesThemAfterLoad()
        {
            var plant = new Plant();
            plant.Standby.AddReference(plant.Motors.AddNew<Motor>("M1"));
            plant.Standby.AddReference(plant.MainMotor);
            // Paths keep the order in which the references were added.
            Assert.Equal(new[] { @".\Motors\M1", @".\MainMotor" }, plant.Standby.LinkPaths);

            var store = new XmlDataStore();
            plant.WriteTo(store);
            var back = new Plant();
            back.ReadFrom(store, PluginClassManager.AllFactories, null);

            Assert.Equal(new[] { back.Motors[0], back.MainMotor }, back.Standby.References);
            Assert.True(back.Standby.AllReferencesValid);
        }

        [Fact]
        public void LinkReachesAnotherRootThroughTheRegistry()
        {
            // The registry is static, so a unique name keeps this root apart from any other test.
            // The finally block removes it again.
            var catalogue = new Plant { Name = "Catalogue" + Guid.NewGuid().ToString("N") };
            var stock = catalogue.Motors.AddNew<Motor>("C1");
            ConceptRegistry.Registry.RegisterReferential(catalogue);
            try
            {
                var plant = new Plant();
                // Naming the root in Referentials lets the link offer objects from that root.
                plant.Drive.Referentials = new[] { catalogue.Name };
                Assert.Contains(stock, plant.Drive.LinkableObjects);

                plant.Drive.Reference = stock;
                // A path into another root starts with "\" and the root's name instead of ".\".
                Assert.Equal(@"\" + catalogue.Name + @"\Motors\C1", plant.Drive.LinkPath);
                var other = new Plant();
                // A plant that was never linked resolves the same path to the same object through
                // the registry.
                other.Drive.LinkPath = plant.Drive.LinkPath;
                Assert.Same(stock, other.Drive.Reference);
            }
            finally
            {
                ConceptRegistry.Registry.UnregisterReferential(catalogue);
            }
        }

        [Fact]
        public void PluginAssemblyLoadedFromFileGivesFactories()
        {
            using (var folder = new TempFolder())
            {
                string dll = folder.File("ValvePlugin.dll");
                // The plugin declares a serialized Size with default 7 and refers to the model
                // assemblies added in CompilePlugin.
                CompilePlugin(dll, "namespace ValvePlugin { [Concept.Model.ConceptVisible(true)] public class Valve : Concept.Model.ConceptComponent { [Concept.Model.ConceptSerialized, Concept.Model.ConceptDefaultValue(7)] public int Size { get; set; } } }");

                var messages = new MessageCollection();
                PluginClassManager.LoadAssembly(dll, messages);

                Assert.Empty(messages);
                Assert.Contains(PluginClassManager.ConceptElementClassList, type => type.FullName == "ValvePlugin.Valve");
                ConceptElement valve = PluginClassManager.AllFactories.CreateObject("ValvePlugin.Valve");
                Assert.Equal("ValvePlugin.Valve", valve.GetType().FullName);
                Assert.Equal(7, valve.GetType().GetProperty("Size").GetValue(valve, null));
                // The created object keeps the same factory that Find returns for its type name.
                Assert.Same(valve.Factory, PluginClassManager.AllFactories.Find("ValvePlugin.Valve"));
            }
        }

        /// <summary>
        /// Compiles C# source with CodeDom into an assembly file. It adds System, System.Core and
        /// the assemblies holding ConceptElement and IntlText as references. On failure, the
        /// assertion message lists every compiler error.
        /// </summary>
        internal static void CompilePlugin(string path, string source)
        {
            // The assembly must be written to disk, since the test then loads it from that path.
            var parameters = new CompilerParameters { OutputAssembly = path, GenerateInMemory = false };
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Core.dll");
            parameters.ReferencedAssemblies.Add(typeof(ConceptElement).Assembly.Location);
            parameters.ReferencedAssemblies.Add(typeof(IntlText).Assembly.Location);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>().Select(e => e.ToString())));
        }
    }
}
