/*
 * Checks how an IoConfiguration keeps its I/O mapping items through saving, loading and cloning.
 * Each test builds a configuration in code and adds technologies, then adds items through Map. It
 * then writes the configuration to a file and reads it into a new IoConfiguration, or clones an
 * item. The asserts fix which component type each factory gives an item, and that names, order,
 * factory links and channel fields survive the round trip. They also fix how loading treats an
 * old-style factory name and an item with no factory.
 */
using System.IO;
using System.Linq;
using Concept.Components;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Components
{
    public class IoMappingTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so TestFolder.Create runs once
        /// per test and each test writes its files under its own path.
        /// </summary>
        readonly string _folder = TestFolder.Create();

        /// <summary>
        /// Adds an item by name and points its factory link at the given factory, which may be
        /// null. The tests expect the item's component to be present right after this, typed by
        /// that factory.
        /// </summary>
        static IoMappingItem Map(IoConfiguration configuration, string name, BaseIoTechnologyFactory factory)
        {
            var item = (IoMappingItem)configuration.IoMappingItems.AddNewElement(name);
            item.IoFactoryLink.Reference = factory;
            return item;
        }

        [Fact]
        public void ItemsLinkedToFactoriesGetPayloadsAndReloadTheSame()
        {
            var configuration = new IoConfiguration { Name = "Io" };
            var simulation = configuration.IoTechnologies.AddNew<IoTechnologySimulation>("IoSimulation");
            var none = configuration.IoTechnologies.AddNew<IoTechnologyNull>("IoNull");
            var ethercat = configuration.IoTechnologies.AddNew<IoTechnologyChannel>("EtherCAT");

            // The factory chooses the component type: the simulation digital input gives
            // IoMappingDefault<bool>, and the null Int64 output gives IoMappingDefaultOuput<long>.
            Assert.IsType<IoMappingDefault<bool>>(Map(configuration, "Start", simulation.SimulationInputDigital).IoMappingComponent.Component);
            Assert.IsType<IoMappingDefaultOuput<long>>(Map(configuration, "Counter", none.NullOutputInt64).IoMappingComponent.Component);
            var door = (IoMappingChannelCyclicInputDigital)Map(configuration, "Door", ethercat.CyclicInputDigital).IoMappingComponent.Component;
            // Non-default values let the asserts after reloading tell saved fields from freshly
            // constructed ones.
            door.Address = 12;
            door.Bit = 3;
            var speed = (IoMappingChannelAcyclicOutputInt16)Map(configuration, "Speed", ethercat.AcyclicOutputInt16).IoMappingComponent.Component;
            speed.NodeAddress = 1001;
            speed.VariablePath = "Drive.Speed";

            var path = Path.Combine(_folder, "io.cxml");
            configuration.SaveToFile(path);
            var read = new IoConfiguration();
            var messages = new MessageCollection();
            read.LoadFromFile(path, messages);

            Assert.Empty(messages);
            // Technologies and items must come back in the order they were added. A factory's
            // display name is its technology name and factory name joined by a backslash, as in
            // IoNull\NullOutputInt64.
            Assert.Equal(new[] { "IoSimulation", "IoNull", "EtherCAT" }, read.IoTechnologies.Select(t => t.Name));
            Assert.Equal(new[] { @"IoSimulation\SimulationInputDigital", @"IoNull\NullOutputInt64", @"EtherCAT\CyclicInputDigital", @"EtherCAT\AcyclicOutputInt16" },
                         read.IoMappingItems.Select(i => i.IoFactoryLink.Reference.DisplayName.ToString()));
            Assert.Equal(new[] { "Start", "Counter", "Door", "Speed" }, read.IoMappingItems.Select(i => i.Name));
            var readDoor = (IoMappingChannelCyclicInputDigital)read.IoMappingItems.Single(i => i.Name == "Door").IoMappingComponent.Component;
            Assert.Equal(12, readDoor.Address);
            Assert.Equal(3, readDoor.Bit);
            var readSpeed = (IoMappingChannelAcyclicOutputInt16)read.IoMappingItems.Single(i => i.Name == "Speed").IoMappingComponent.Component;
            Assert.Equal(1001, readSpeed.NodeAddress);
            Assert.Equal("Drive.Speed", readSpeed.VariablePath);
        }

        [Fact]
        public void ItemWithoutFactoryIsClonedWithoutPayload()
        {
            var configuration = new IoConfiguration { Name = "Io" };
            var item = (IoMappingItem)configuration.IoMappingItems.AddNewElement("Loose");

            // Loose was never linked to a factory, so its clone is expected to carry no component.
            var clone = (IoMappingItem)item.Clone();

            Assert.Null(clone.IoMappingComponent.Component);
        }

        [Fact]
        public void OldFactoryNamesMapToSimulationAndItemsWithoutFactoryAreDropped()
        {
            var configuration = new IoConfiguration { Name = "Io" };
            var none = configuration.IoTechnologies.AddNew<IoTechnologyNull>("IoNull");
            Map(configuration, "Start", none.NullInputDigital);
            Map(configuration, "Loose", null);
            var path = Path.Combine(_folder, "old.cxml");
            configuration.SaveToFile(path);
            // Puts the bare name IoMappingNullItemInputDigital where the saved factory path was.
            // The load is expected to link it to the simulation digital input factory and to add
            // an IoSimulation technology for it, although only IoNull was saved.
            File.WriteAllText(path, File.ReadAllText(path).Replace(@"IoNull\NullInputDigital", "IoMappingNullItemInputDigital"));

            var read = new IoConfiguration();
            var messages = new MessageCollection();
            read.LoadFromFile(path, messages);

            // Single throws unless exactly one item is read, so Loose, saved without a factory,
            // must not come back.
            var start = read.IoMappingItems.Single();
            Assert.Equal("Start", start.Name);
            Assert.Equal(@"IoSimulation\SimulationInputDigital", start.IoFactoryLink.Reference.DisplayName.ToString());
            Assert.IsType<IoMappingDefault<bool>>(start.IoMappingComponent.Component);
            Assert.Contains(read.IoTechnologies.OfType<IoTechnology>(), t => t is IoTechnologySimulation && t.Name == "IoSimulation");
            Assert.Contains("Could not find factory for object 1", messages);
        }
    }
}
