/*
 * Process-wide static tables used by the Ocf extension methods. One maps each root container to
 * its connector, one caches each resolved container's client together with the connector it came
 * through, and one lists registered connections. A container can be bound to only one connector.
 * Its cached clients are purged by connector when the root container is disconnected. Only changes
 * to the client cache take a lock.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Concept.Model;
using Ocf;

#endregion

namespace Concept.Ocf
{
    internal static class OcfRegistry
    {
        #region Connector Registry

        /// <summary>
        /// At most one connector per container; nested containers reach it by walking up their
        /// Container chain.
        /// </summary>
        static Dictionary<ConceptContainer, OcfConnector> _connectors;

        static OcfRegistry()
        {
            _connectors = new Dictionary<ConceptContainer, OcfConnector>();
            _ocfClients = new Dictionary<ConceptContainer, OcfClientConnected>();
            _ocfConnections = new List<OcfConnection>();
        }

        /// <summary>
        /// Adding a connection that is already listed is ignored.
        /// </summary>
        internal static void Connect(OcfConnection connection)
        {
            if (!_ocfConnections.Contains(connection))
                _ocfConnections.Add(connection);
        }

        internal static void Disconnect(OcfConnection connection)
        {
            if (_ocfConnections.Contains(connection))
            {
                _ocfConnections.Remove(connection);
            }
        }

        /// <summary>
        /// Registering the same pair again is a no-op, while a different connector for the same
        /// container throws.
        /// </summary>
        internal static void Connect(ConceptContainer container, OcfConnector connector)
        {
            if (!_connectors.ContainsKey(container))
            {
                _connectors.Add(container, connector);
            }
            else
            {
                if (_connectors[container] != connector)
                    throw new OcfException("This container has already be assigned to a connector");
            }
        }

        /// <summary>
        /// The first cached client for a container is kept; later calls and null clients are
        /// ignored, so a failed lookup is never cached.
        /// </summary>
        internal static void Connect(ConceptContainer container, IOcfClient client, OcfConnector connector)
        {
            if (!_ocfClients.ContainsKey(container))
            {
                if (client != null)
                {
                    lock (_ocfClients)
                    {
                        _ocfClients.Add(container, new OcfClientConnected(client, connector));
                    }
                }
            }
        }

        /// <summary>
        /// Drops every cached client resolved through this container's connector, not only the
        /// container's own entry.
        /// </summary>
        internal static void Disconnect(ConceptContainer container)
        {
            if (_connectors.ContainsKey(container))
            {
                OcfConnector connector = _connectors[container];
                if (connector != null)
                    DisconnectOcfClient(connector);
                _connectors.Remove(container);
            }
        }

        /// <summary>
        /// The index advances only when the entry at it is kept; after a removal the same index is
        /// examined again, and the loop ends when the index reaches the shrinking count.
        /// </summary>
        internal static void DisconnectOcfClient(OcfConnector connector)
        {
            var index = 0;
            while (index < _ocfClients.Count)
            {
                var connectedClient = _ocfClients.ElementAt(index);
                if (connectedClient.Value.Connector == connector)
                {
                    lock (_ocfClients)
                    {
                        _ocfClients.Remove(connectedClient.Key);
                    }
                }
                else
                    index++;
            }
        }

        internal static OcfConnector GetConnectorOf(ConceptContainer container)
        {
            if (_connectors.ContainsKey(container))
                return _connectors[container];
            return null;
        }

        /// <summary>
        /// Linear scan comparing each connector's root client by reference.
        /// </summary>
        internal static OcfConnector GetConnectorOf(IOcfClient client)
        {
            foreach (var connector in _connectors.Values)
            {
                if (connector.OcfClient == client)
                    return connector;
            }

            return null;
        }

        internal static IOcfClient GetOcfClientOf(ConceptContainer container)
        {
            if (_ocfClients.ContainsKey(container))
            {
                return _ocfClients[container].Client;
            }
            return null;
        }

        #endregion

        #region Designer dependent part

        /// <summary>
        /// A live view of the dictionary's values, so it reflects later connects and disconnects.
        /// </summary>
        internal static IEnumerable<OcfConnector> Connectors
        {
            get { return _connectors.Values; }
        }

        static Dictionary<ConceptContainer, OcfClientConnected> _ocfClients;
        static List<OcfConnection> _ocfConnections;

        internal static IEnumerable<OcfConnection> Connections
        {
            get { return _ocfConnections; }
        }

        #endregion
    }

    /// <summary>
    /// Cache entry whose connector is kept so DisconnectOcfClient can purge every client resolved
    /// through it.
    /// </summary>
    public class OcfClientConnected
    {
        public OcfClientConnected(IOcfClient client, OcfConnector connector)
        {
            Client = client;
            Connector = connector;
        }

        public IOcfClient Client { get; private set; }
        public OcfConnector Connector { get; private set; }
    }
}
