// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;

#endregion

namespace Ocf.Native
{
    /// <summary>
    /// Client transport over UDP to one host and port: a request datagram, then the reply with the
    /// same id within the time-out. Thread-safe; every failure is thrown as OcfException.
    /// </summary>
    internal class OcfClientUdp
    {
        #region Fields

        readonly string _host;
        readonly int _port;
        readonly TimeSpan _timeout;
        readonly object _lock = new object();
        UdpClient _udp;
        int _lastId;

        #endregion

        #region Constructors

        public OcfClientUdp(string host, int port, TimeSpan timeout)
        {
            if (host == null)
                throw new ArgumentNullException("host");

            _host = host;
            _port = port;
            _timeout = timeout;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sends one request and returns its reply; an error reply is thrown as OcfException.
        /// </summary>
        public XElement Send(string op, string path, string member, IEnumerable<object> args)
        {
            lock (_lock)
            {
                var id = ++_lastId;
                var request = OcfProtocol.Request(id, op, path, member, args);
                byte[] data;
                try
                {
                    data = OcfProtocol.Encode(request);
                }
                catch (ArgumentException ex)
                {
                    throw new OcfException("The request cannot be encoded: " + ex.Message, ex);
                }

                if (data.Length > OcfProtocol.MaxDatagram)
                    throw new OcfException(String.Format("Request of {0} bytes is too large for one datagram", data.Length));
                if (OcfUtils.Debug)
                    Console.WriteLine("Ocf client {0}:{1} > {2}", _host, _port, OcfProtocol.Text(request));

                var reply = Exchange(data, id);
                if (OcfUtils.Debug)
                    Console.WriteLine("Ocf client {0}:{1} < {2}", _host, _port, OcfProtocol.Text(reply));
                if (OcfProtocol.IsError(reply))
                    throw new OcfException(OcfProtocol.ErrorText(reply));
                return reply;
            }
        }

        #endregion

        #region Private methods

        XElement Exchange(byte[] data, int id)
        {
            var expectedId = id.ToString(System.Globalization.CultureInfo.InvariantCulture);
            try
            {
                if (_udp == null)
                {
                    _udp = new UdpClient(AddressFamily.InterNetwork);
                    _udp.Connect(_host, _port);
                }

                _udp.Send(data, data.Length);

                var watch = Stopwatch.StartNew();
                while (true)
                {
                    var remaining = _timeout - watch.Elapsed;
                    if (remaining <= TimeSpan.Zero)
                        throw new SocketException((int)SocketError.TimedOut);
                    _udp.Client.ReceiveTimeout = Math.Max(1, (int)Math.Ceiling(remaining.TotalMilliseconds));

                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var received = _udp.Receive(ref from);

                    XElement reply;
                    try
                    {
                        reply = OcfProtocol.Decode(received, received.Length);
                    }
                    catch (Exception)
                    {
                        continue; // not an Ocf reply
                    }

                    // A reply with another id answers an earlier request that timed out.
                    if ((string)reply.Attribute("id") == expectedId)
                        return reply;
                }
            }
            catch (SocketException ex)
            {
                Drop();
                if (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
                    throw new OcfException(String.Format("No reply from {0}:{1} within {2} ms", _host, _port, _timeout.TotalMilliseconds), ex);
                if (ex.SocketErrorCode == SocketError.ConnectionRefused || ex.SocketErrorCode == SocketError.ConnectionReset)
                    throw new OcfException(String.Format("No Ocf server on {0}:{1} (connection refused)", _host, _port), ex);
                throw new OcfException(String.Format("Cannot reach {0}:{1}: {2}", _host, _port, ex.Message), ex);
            }
        }

        /// <summary>
        /// Closes the socket so the next request starts on a fresh one.
        /// </summary>
        void Drop()
        {
            if (_udp != null)
            {
                _udp.Close();
                _udp = null;
            }
        }

        #endregion
    }
}
