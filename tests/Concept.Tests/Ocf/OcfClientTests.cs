/*
 * Runs the OCF client classes against a live generator server, started as a process by the shared
 * OcfServerProcess fixture. Tests read fields, call methods, mirror remote containers, browse
 * metadata and cover a stopped and restarted server. Sessions created with true are waited on
 * until IsValid(false) turns true. Sessions created with false validate their connector themselves
 * with IsValid(true). Remote state such as the frequency, the id and the running server is shared
 * through the collection.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Concept.Model;
using Concept.Ocf;
using GeneratorLiveWcfServerApp;
using Ocf;
using Xunit;

namespace Concept.Tests.Ocf
{
    /// <summary>
    /// 008's client classes against the running 009 server.
    /// </summary>
    [Collection("OcfServer")]
    public class OcfClientTests
    {
        /// <summary>
        /// The trailing backslash lets a member name be appended directly.
        /// </summary>
        private const string SinusPath = @"Test\Generators\Generator Sinus\";

        /// <summary>
        /// Shared by the whole collection: stopping it here affects every test until it is started
        /// again.
        /// </summary>
        private readonly OcfServerProcess _server;

        public OcfClientTests(OcfServerProcess server)
        {
            _server = server;
        }

        /// <summary>
        /// Builds an info field for one member of the sine generator from the shared path.
        /// </summary>
        private static OcfInfoField Field(string member)
        {
            var field = new OcfInfoField();
            field.Initialize(SinusPath + member, null, true);
            return field;
        }

        [Fact]
        public void ThreadValidatesTheConnectorOfOcfConnectTo()
        {
            using (var session = new OcfClientSession(true))
            {
                // WaitUntil polls for up to 5000 ms and returns whether the condition became true.
                Assert.True(OcfServerProcess.WaitUntil(() => session.Connector.IsValid(false), 5000));
                Assert.Equal(string.Empty, session.Connector.LastExceptionMessage);
                Assert.True(session.Root.OcfIsValid());
            }
        }

        [Fact]
        public void InfoFieldGetsLiveSignalValues()
        {
            using (var session = new OcfClientSession(true))
            {
                Assert.True(OcfServerProcess.WaitUntil(() => session.Connector.IsValid(false), 5000));
                var field = Field("SignalValue");
                // Value stays null until the first result arrives.
                Assert.True(OcfServerProcess.WaitUntil(() => field.Value != null, 5000));
                Assert.False(field.HasError);
                var first = field.Value;

                // Asks for a new evaluation. The live signal changes, so the test waits for a
                // value different from the first.
                field.AskEvaluate();

                Assert.True(OcfServerProcess.WaitUntil(() => field.Value != first, 5000));
                Assert.False(field.HasError);
                // The server sends values with invariant formatting, so they are parsed with the
                // same culture.
                Assert.InRange(double.Parse(field.Value, CultureInfo.InvariantCulture), -10, 10);
            }
        }

        [Fact]
        public void InfoMethodCallsSetFrequency()
        {
            using (var session = new OcfClientSession(true))
            {
                Assert.True(OcfServerProcess.WaitUntil(() => session.Connector.IsValid(false), 5000));
                var method = new OcfInfoMethod();
                method.Initialize(SinusPath + "SetFrequency(frequency)", null, new object[] { "3" });

                method.AskEvaluate();

                // A void method reports "<void>" as its value once the call is done.
                Assert.True(OcfServerProcess.WaitUntil(() => method.Value == "<void>", 5000));
                var frequency = Field("Frequency");
                // Setting the frequency to 3 shows up when the Frequency field is read.
                Assert.True(OcfServerProcess.WaitUntil(() => frequency.Value == "3", 5000));
            }
        }

        [Fact]
        public void ConnectedContainerEvaluatesExecutesAndGetsMetadata()
        {
            using (var session = new OcfClientSession(false))
            {
                // The local containers copy the remote names, so their path under the root matches
                // the remote generator.
                var sinus = new ConceptComponent { Name = "Generator Sinus" };
                var generators = new ConceptComponent { Name = "Generators" };
                session.Root.Add(generators);
                generators.Add(sinus);
                // Without an OcfThread, nothing is sent until the connector is validated.
                Assert.Null(sinus.OcfEvaluate("Amplitude"));
                Assert.True(session.Connector.IsValid(true));

                // The id is set remotely, and the Id evaluation below reads it back.
                sinus.OcfExecute("SetId", "sinus-1");

                Assert.Equal("10", sinus.OcfEvaluate("Amplitude"));
                Assert.Equal("sinus-1", sinus.OcfEvaluate("Id"));
                Assert.Contains("SignalValue", sinus.OcfGetMetaData().Select(m => m.Name));
                Assert.Equal("Generator Sinus", sinus.OcfGetName());
            }
        }

        [Fact]
        public void OcfReadPullsTheRemoteListAndOcfWriteIsRefused()
        {
            using (var session = new OcfClientSession(false))
            {
                // This Generators type comes from the server application, so OcfRead can create
                // GeneratorSinus items of the same types.
                var generators = new Generators { Name = "Generators" };
                session.Root.Add(generators);
                Assert.True(session.Connector.IsValid(true));
                string error;

                Assert.True(generators.OcfRead(out error), error);

                Assert.Equal(new[] { "Generator Sinus", "Generator Square" }, generators.Cast<ConceptElement>().Select(g => g.Name));
                Assert.IsType<GeneratorSinus>(generators.Cast<ConceptElement>().First());
                // Writing the list back is refused, and the error holds "Access denied".
                Assert.False(generators.OcfWrite(out error));
                Assert.Contains("Access denied", error);
            }
        }

        [Fact]
        public void MetadataIsBrowsedAsynchronouslyOnTheThread()
        {
            using (var session = new OcfClientSession(true))
            {
                // Uses the connection's client directly, without a local container tree.
                var child = new OcfMemberChild(session.Connection.IOcfClient.GetChild("Generators", false));
                var received = new List<MetaDataMember>();
                var done = new ManualResetEvent(false);

                // The callback signals the event. The test waits at most 5 seconds before it
                // checks the members.
                child.Client.GetMetadataAsync((sender, members) => { received.AddRange(members); done.Set(); });

                Assert.True(done.WaitOne(5000));
                Assert.Contains(received, m => m.Name == "Generator Sinus" && m.MemberType == MemberType.Child);
                Assert.Contains(received, m => m.Name == "__xml__" && m.MemberType == MemberType.Reading);
            }
        }

        [Fact]
        public void ContainerWithoutConnectionGetsNothingAndFailsToReadOrWrite()
        {
            // Not added to any session root, so there is no connector.
            var loose = new Generators { Name = "Generators" };
            string error;

            Assert.Null(loose.OcfEvaluate("Amplitude"));
            Assert.Null(loose.OcfGetMetaData());
            Assert.False(loose.OcfRead(out error));
            // Read and write report the same fixed error when no host can be reached.
            Assert.Equal("Could not reach host", error);
            Assert.False(loose.OcfWrite(out error));
            Assert.Equal("Could not reach host", error);
        }

        [Fact]
        public void StoppedServerFailsCallsInvalidatesTheConnectorAndReconnects()
        {
            using (var session = new OcfClientSession(true))
            {
                Assert.True(OcfServerProcess.WaitUntil(() => session.Connector.IsValid(false), 5000));
                var field = Field("Amplitude");
                Assert.True(OcfServerProcess.WaitUntil(() => field.Value == "10", 5000));
                var sinus = (ConceptContainer)session.Root.Find(@"Generators\Generator Sinus");

                // The finally block restarts the server so later tests in the collection find it
                // running.
                _server.Stop();
                try
                {
                    // A direct call while the connector still looks valid throws OcfException.
                    Assert.Throws<OcfException>(() => sinus.OcfEvaluate("Amplitude"));
                    field.AskEvaluate();
                    Assert.True(OcfServerProcess.WaitUntil(() => field.HasError, 5000));
                    Assert.True(OcfServerProcess.WaitUntil(() => !session.Connector.IsValid(false), 5000));
                    // Once the connector is invalid, evaluation returns null instead of throwing.
                    Assert.Null(sinus.OcfEvaluate("Amplitude"));
                }
                finally
                {
                    _server.Start();
                }

                // After the restart, the connector becomes valid again with no new session.
                Assert.True(OcfServerProcess.WaitUntil(() => session.Connector.IsValid(false), 5000));
                field.AskEvaluate();
                Assert.True(OcfServerProcess.WaitUntil(() => !field.HasError && field.Value == "10", 5000));
            }
        }
    }
}
