// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;
using System.Xml.Linq;

#endregion

namespace Ocf
{
    /// <summary>
    /// Server side of Ocf: WaitInvocation waits for one request, ExecuteInvocation answers it
    /// against a reflector tree. A transport derives from it (see Ocf.Native.DynamicInvocationServerUdp).
    /// </summary>
    public abstract class DynamicInvocationServer
    {
        #region Constructors

        protected DynamicInvocationServer(string name)
        {
            Name = name;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// True when a request is waiting to be executed; false when none came within timeout.
        /// Never throws.
        /// </summary>
        public abstract bool WaitInvocation(TimeSpan timeout);

        /// <summary>
        /// Answers the waiting request, if any, against root: a path is resolved child by child from
        /// root. Every failure becomes an error reply; this method never throws.
        /// </summary>
        public void ExecuteInvocation(InvocableReflector root)
        {
            try
            {
                byte[] request;
                int length;
                if (!TakeRequest(out request, out length))
                    return;

                var reply = Answer(root, request, length);
                var id = (string)reply.Attribute("id");
                byte[] data;
                try
                {
                    data = OcfProtocol.Encode(reply);
                }
                catch (Exception ex)
                {
                    // e.g. a value holding characters XML cannot carry
                    reply = OcfProtocol.Error(id, "The reply cannot be encoded: " + ex.Message);
                    data = OcfProtocol.Encode(reply);
                }

                if (data.Length > OcfProtocol.MaxDatagram)
                {
                    reply = OcfProtocol.Error(id, String.Format("Reply of {0} bytes is too large for one datagram", data.Length));
                    data = OcfProtocol.Encode(reply);
                }

                if (OcfUtils.Debug)
                    Console.WriteLine("Ocf server '{0}' < {1}", Name, OcfProtocol.Text(reply));
                SendReply(data);
            }
            catch (Exception ex)
            {
                if (OcfUtils.Debug)
                    Console.WriteLine("Ocf server '{0}': reply not sent: {1}", Name, ex.Message);
            }
        }

        #endregion

        #region Transport (implemented by derived servers)

        /// <summary>
        /// Hands out the request waiting since WaitInvocation, and remembers where its reply goes.
        /// </summary>
        protected abstract bool TakeRequest(out byte[] request, out int length);

        /// <summary>
        /// Sends the reply of the last request taken.
        /// </summary>
        protected abstract void SendReply(byte[] reply);

        #endregion

        #region Dispatch

        XElement Answer(InvocableReflector root, byte[] data, int length)
        {
            string id = null;
            string target = null;
            try
            {
                var request = OcfProtocol.Decode(data, length);
                if (OcfUtils.Debug)
                    Console.WriteLine("Ocf server '{0}' > {1}", Name, OcfProtocol.Text(request));

                id = (string)request.Attribute("id");
                var op = (string)request.Attribute("op");
                var path = (string)request.Attribute("path") ?? string.Empty;
                var member = (string)request.Attribute("member");
                var args = OcfProtocol.Arguments(request);
                target = member == null ? path : (path.Length > 0 ? path + @"\" + member : member);

                var node = Resolve(root, path);
                switch (op)
                {
                    case OcfProtocol.OpMeta:
                        return OcfProtocol.MetaDataReply(id, node.GetMetaData());

                    case OcfProtocol.OpSet:
                        if (args.Length != 1)
                            throw new OcfException("A set needs exactly one value");
                        node.SetValue(member, args[0]);
                        return OcfProtocol.Reply(id);

                    case OcfProtocol.OpEval:
                        bool isVoid;
                        var result = node.Evaluate(member, args, out isVoid);
                        return OcfProtocol.Reply(id, result, isVoid);

                    default:
                        throw new OcfException(String.Format("Unknown operation '{0}'", op));
                }
            }
            catch (Exception ex)
            {
                return OcfProtocol.Error(id, target == null ? ex.Message : String.Format("{0}: {1}", target, ex.Message));
            }
        }

        static InvocableReflector Resolve(InvocableReflector root, string path)
        {
            if (root == null)
                throw new OcfException("The server has no root to serve");

            var node = root;
            foreach (var segment in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                node = node.GetChild(segment);
                if (node == null)
                    throw new OcfException(String.Format("No child '{0}'", segment));
            }

            return node;
        }

        #endregion
    }
}
