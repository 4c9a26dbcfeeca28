/*
 * Starts the built generator server under mono as one xUnit collection fixture, so every test in
 * the "OcfServer" collection talks to the same running process. Start first checks that the UDP
 * port is free, then launches the server with its stdout and stderr copied line by line into a
 * locked buffer. It then polls with metadata requests until the server answers, and kills it if no
 * answer comes within 20 seconds. Stop kills and releases the process, and Dispose calls it.
 * OcfClientSession builds a local component tree connected to that server as connection "Test",
 * with an optional OcfThread, and undoes the connection on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Concept.Model;
using Concept.Ocf;
using Ocf;
using Xunit;

namespace Concept.Tests.Ocf
{
    /// <summary>
    /// Ocf tests share one server on the program's own port 10000, so none of them runs in parallel
    /// with another.
    /// </summary>
    [CollectionDefinition("OcfServer")]
    public class OcfServerCollection : ICollectionFixture<OcfServerProcess>
    {
    }

    /// <summary>
    /// The built GeneratorLiveWcfServerApp.exe (copied beside the test assembly with libwinmm.so)
    /// run under mono; stopped with Kill on the Process started here.
    /// </summary>
    public sealed class OcfServerProcess : IDisposable
    {
        /// <summary>
        /// Start probes this port, and the server, the tests and OcfClientSession all connect to it
        /// on loopback.
        /// </summary>
        public const int Port = 10000;

        /// <summary>
        /// The Process events append to this buffer from reader threads while tests read it, so
        /// every access takes a lock on the builder itself.
        /// </summary>
        private readonly StringBuilder _output = new StringBuilder();
        private Process _process;

        public OcfServerProcess()
        {
            Start();
        }

        public string Output
        {
            // Returns a copy taken under the lock, so a caller never sees a half-appended line.
            get { lock (_output) return _output.ToString(); }
        }

        /// <summary>
        /// Starts the server and waits until it answers a metadata request.
        /// </summary>
        public void Start()
        {
            // Binding a throwaway socket makes a busy port fail at once with a clear message; the
            // probe is disposed before the server starts, which frees the port again.
            using (var probe = new UdpClient())
            {
                try
                {
                    probe.Client.Bind(new IPEndPoint(IPAddress.Any, Port));
                }
                catch (SocketException)
                {
                    throw new InvalidOperationException("UDP port " + Port + " is taken: the Ocf tests need it for the server.");
                }
            }

            // The server executable is looked for in the folder of the assembly that defines
            // GeneratorLiveWcfServerApp.Generators, and it runs with that folder as its working
            // directory.
            var folder = Path.GetDirectoryName(typeof(GeneratorLiveWcfServerApp.Generators).Assembly.Location);
            // The path is quoted so that a folder name with spaces stays one argument to mono.
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "GeneratorLiveWcfServerApp.exe") + "\"")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Clearing the buffer keeps a restart from showing output left by an earlier run.
            lock (_output) _output.Clear();
            _process = new Process { StartInfo = startInfo };
            // The handlers are attached before Start, and BeginOutputReadLine and
            // BeginErrorReadLine come after it, as Process requires. A null e.Data at the end of a
            // stream adds an empty line.
            _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            var connection = new OcfConnection("Test", "127.0.0.1", Port);
            // Polls about every 20 ms for up to 20000 ms, sending one metadata request per poll; a
            // failed poll just counts as not ready yet.
            if (!WaitUntil(() => Answers(connection), 20000))
            {
                // The process is killed before throwing, because a constructor that throws leaves
                // no fixture for the caller to dispose.
                Stop();
                throw new InvalidOperationException("The Ocf server did not answer:\n" + Output);
            }
        }

        public void Stop()
        {
            // A null _process means the server was never started or was already stopped, so
            // calling Stop twice does nothing.
            if (_process == null)
                return;
            if (!_process.HasExited)
            {
                _process.Kill();
                // Waits up to 5 s for the process to exit after Kill, so the port is normally free
                // again when Stop returns.
                _process.WaitForExit(5000);
            }
            _process.Dispose();
            _process = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// The condition is checked before any wait, so one that is already true returns at once.
        /// The timeout is checked only after a failed check, so with 0 ms the condition runs
        /// exactly once before false is returned.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Ready means at least one metadata entry was returned; an empty answer or an OcfException
        /// both count as not ready, and any other exception propagates.
        /// </summary>
        private static bool Answers(OcfConnection connection)
        {
            try
            {
                return connection.IOcfClient.GetMetaData().Any();
            }
            catch (OcfException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A local container connected to the server as connection "Test" (the head of OcfPaths),
    /// with an OcfThread when asked; disconnected on Dispose.
    /// </summary>
    public sealed class OcfClientSession : IDisposable
    {
        /// <summary>
        /// Without a thread, Thread stays null and that null is passed to OcfConnectTo.
        /// </summary>
        public OcfClientSession(bool withThread)
        {
            Root = new ConceptComponent { Name = "Client" };
            Connection = new OcfConnection("Test", "127.0.0.1", OcfServerProcess.Port);
            if (withThread)
                Thread = new OcfThread();
            Root.OcfConnectTo(Connection, Thread);
            // The connector is looked up only after OcfConnectTo has run on Root.
            Connector = ConceptOcfUtils.FindConnectorFor(Root);
        }

        public ConceptComponent Root { get; private set; }

        public OcfConnection Connection { get; private set; }

        public OcfThread Thread { get; private set; }

        public OcfConnector Connector { get; private set; }

        public void Dispose()
        {
            // The thread is stopped before the connection is dropped.
            if (Thread != null)
                Thread.Stop();
            Root.OcfDisconnect(Connection);
        }
    }
}
