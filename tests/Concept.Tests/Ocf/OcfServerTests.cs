/*
 * Queries the shared server process over fresh OcfConnection objects: it reads metadata, live
 * generator values, method calls, a refused property write, the XML view of the generator list and
 * error replies. Nodes are reached from the root client by backslash-separated paths, and members
 * are read by name with Evaluate, which returns text. Every test in the class uses the same
 * server, so a state change, such as the Square generator's frequency and Id set below, stays in
 * place for any test that runs later.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Ocf;
using Xunit;

namespace Concept.Tests.Ocf
{
    /// <summary>
    /// 009 GeneratorLiveWcfServerApp, from its own Main, asked over UDP on loopback.
    /// </summary>
    [Collection("OcfServer")]
    public class OcfServerTests
    {
        /// <summary>
        /// Backslash-separated child path from the server root, resolved by
        /// OcfUtils.GetChildByPath.
        /// </summary>
        private const string Sinus = @"Generators\Generator Sinus";
        private const string Square = @"Generators\Generator Square";

        private readonly OcfServerProcess _server;

        public OcfServerTests(OcfServerProcess server)
        {
            _server = server;
        }

        private static IOcfClient Node(OcfConnection connection, string path)
        {
            return OcfUtils.GetChildByPath(connection.IOcfClient, path, false);
        }

        /// <summary>
        /// The invariant culture makes server text such as "2.5" parse the same on any machine
        /// culture.
        /// </summary>
        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ServerPrintsBannerAndPort()
        {
            // The output is read asynchronously: it may come in after the first answer.
            Assert.True(OcfServerProcess.WaitUntil(() => _server.Output.Contains("Server started on port: 10000"), 5000), _server.Output);
            // Only the port line is waited for; the banner is then expected to be in the buffer
            // already.
            Assert.Contains("This is a Ocf Server (ConceptHmi) demo.", _server.Output);
        }

        [Fact]
        public void MetadataDescribesTheGeneratorTree()
        {
            var connection = new OcfConnection("Test", "127.0.0.1", OcfServerProcess.Port);
            // Assert.Equal on sequences checks both count and order, so the root must have exactly
            // one child.
            Assert.Equal(new[] { "Generators" }, connection.IOcfClient.GetMetaData().Where(m => m.MemberType == MemberType.Child).Select(m => m.Name));
            Assert.Equal(new[] { "Generator Sinus", "Generator Square" },
                Node(connection, "Generators").GetMetaData().Where(m => m.MemberType == MemberType.Child).Select(m => m.Name));

            // ToDictionary throws on duplicate member names, so this line also requires unique
            // names.
            var members = Node(connection, Sinus).GetMetaData().ToDictionary(m => m.Name, m => m.MemberType);
            Assert.Equal(MemberType.Reading, members["SignalValue"]);
            Assert.Equal(MemberType.Reading, members["Amplitude"]);
            // Settable properties are reported read-only: the tree is served under Read.
            Assert.Equal(MemberType.Reading, members["Frequency"]);
            Assert.Equal(MemberType.Method, members["SetFrequency"]);
            Assert.Equal(MemberType.Method, members["SetId"]);
        }

        [Fact]
        public void GeneratorsAnswerTheirLiveValues()
        {
            var connection = new OcfConnection("Test", "127.0.0.1", OcfServerProcess.Port);
            var sinus = Node(connection, Sinus);
            Assert.Equal("10", sinus.Evaluate("Amplitude"));
            var first = Number(sinus.Evaluate("SignalValue"));
            // The 30 ms pause lets the sine signal move between the two reads; both readings are
            // parsed as numbers before they are compared.
            System.Threading.Thread.Sleep(30);
            var second = Number(sinus.Evaluate("SignalValue"));
            // With Amplitude "10", a sine sample must lie within -10 to 10.
            Assert.InRange(first, -10, 10);
            Assert.NotEqual(first, second);

            var square = Node(connection, Square);
            Assert.Equal("10", square.Evaluate("HighLevel"));
            // A square sample is either the high level "10" or "0".
            Assert.Contains(square.Evaluate("SignalValue"), new[] { "10", "0" });
        }

        [Fact]
        public void SetFrequencyAndSetIdChangeLaterReads()
        {
            var connection = new OcfConnection("Test", "127.0.0.1", OcfServerProcess.Port);
            var square = Node(connection, Square);

            // SetFrequency is a method: through Evaluate it returns null. SetId is called with
            // Execute, and the reads that follow show that the server applied both calls.
            Assert.Null(square.Evaluate("SetFrequency", 2.5));
            square.Execute("SetId", "square-1");

            // The server formats the frequency back as "2.5".
            Assert.Equal("2.5", square.Evaluate("Frequency"));
            Assert.Equal("square-1", square.Evaluate("Id"));
        }

        [Fact]
        public void PropertyWriteIsRefusedUnderRead()
        {
            var connection = new OcfConnection("Test", "127.0.0.1", OcfServerProcess.Port);
            var sinus = Node(connection, Sinus);
            // The value is read before the write so the test can show that the refused write left
            // it unchanged.
            var before = sinus.Evaluate("Offset");

            var error = Assert.Throws<OcfException>(() => sinus.SetValue("Offset", "7"));

            Assert.Contains("Access denied", error.Message);
            Assert.Equal(before, sinus.Evaluate("Offset"));
        }

        [Fact]
        public void GeneratorsXmlReturnsTheListAsXml()
        {
            var connection = new OcfConnection("Test", "127.0.0.1", OcfServerProcess.Port);
            // The "__xml__" member returns the whole generator list serialized as XML text.
            var xml = XElement.Parse(Node(connection, "Generators").Evaluate("__xml__"));

            Assert.Equal("Generators", xml.Name.LocalName);
            // The list is written as a Count element followed by Item0, Item1 and so on, each
            // holding Factory, Name and a Data element with the generator's values.
            Assert.Equal("2", (string)xml.Element("Count"));
            Assert.Equal("GeneratorModel.GeneratorSinus", (string)xml.Element("Item0").Element("Factory"));
            Assert.Equal("Generator Sinus", (string)xml.Element("Item0").Element("Name"));
            Assert.Equal("GeneratorModel.GeneratorSquare", (string)xml.Element("Item1").Element("Factory"));
            Assert.Equal("10", (string)xml.Element("Item0").Element("Data").Element("Amplitude"));
        }

        [Fact]
        public void UnknownPathOrMemberGivesAnErrorAndTheServerGoesOn()
        {
            var connection = new OcfConnection("Test", "127.0.0.1", OcfServerProcess.Port);
            // The path is resolved inside the lambda, so an error from the lookup or from Evaluate
            // is caught by Assert.Throws.
            Assert.Contains("No child 'Nowhere'", Assert.Throws<OcfException>(() => Node(connection, @"Generators\Nowhere").Evaluate("SignalValue")).Message);
            Assert.Throws<OcfException>(() => Node(connection, Sinus).Evaluate("Nothing"));
            // A method argument that cannot be read as a number also gives an OcfException.
            Assert.Throws<OcfException>(() => Node(connection, Sinus).Evaluate("SetFrequency", "not a number"));

            // A normal read after the errors shows the server still answers.
            Assert.Equal("10", Node(connection, Sinus).Evaluate("Amplitude"));
        }
    }
}
