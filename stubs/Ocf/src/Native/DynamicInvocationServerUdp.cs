// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;
using System.Net;
using System.Net.Sockets;

#endregion

namespace Ocf.Native
{
    /// <summary>
    /// Ocf server over UDP: one datagram a request, the reply sent back to the sender's address and
    /// port. Listens on every IPv4 address; the constructor throws SocketException when the port is
    /// taken.
    /// </summary>
    public class DynamicInvocationServerUdp : DynamicInvocationServer
    {
        #region Fields

        readonly Socket _socket;
        readonly byte[] _buffer = new byte[65536];
        int _requestLength;
        EndPoint _sender;
        EndPoint _replyTo;

        #endregion

        #region Constructors

        public DynamicInvocationServerUdp(string name, int port)
            : base(name)
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                _socket.Bind(new IPEndPoint(IPAddress.Any, port));
            }
            catch
            {
                _socket.Close();
                throw;
            }
        }

        #endregion

        #region DynamicInvocationServer

        public override bool WaitInvocation(TimeSpan timeout)
        {
            if (_requestLength > 0)
                return true;

            try
            {
                var microseconds = timeout < TimeSpan.Zero ? -1 : (int)Math.Min(int.MaxValue, timeout.Ticks / 10);
                if (!_socket.Poll(microseconds, SelectMode.SelectRead))
                    return false;

                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                var length = _socket.ReceiveFrom(_buffer, ref sender);
                if (length <= 0)
                    return false;

                _sender = sender;
                _requestLength = length;
                return true;
            }
            catch (SocketException)
            {
                // e.g. an ICMP error left by an earlier reply; nothing to answer.
                return false;
            }
        }

        protected override bool TakeRequest(out byte[] request, out int length)
        {
            request = _buffer;
            length = _requestLength;
            _replyTo = _sender;
            _requestLength = 0;
            return length > 0;
        }

        protected override void SendReply(byte[] reply)
        {
            _socket.SendTo(reply, _replyTo);
        }

        #endregion
    }
}
