/*
 * Extension methods that bind a ConceptContainer tree to a remote Ocf client and forward reads,
 * writes, evaluations and calls to it. Binding creates an OcfConnector, registers it in
 * OcfRegistry for the root container and optionally hands it to an OcfThread, which is tracked in
 * Connectors. Every forwarding method climbs Container links to the nearest registered connector
 * and acts only when that connector's cached validity is true. The client for a nested container
 * is resolved by its path relative to the connector's root and cached in the registry.
 * Whole-container state travels as XML through the "__xml__" member, and failed reads restore the
 * previous XML.
 */
#region

using System;
using System.Collections.Generic;
using Concept.Model;
using Concept.Utils;
using Ocf;

#endregion

namespace Concept.Ocf
{
    public static class ConceptOcfUtils
    {
        #region Connection Management

        #region OcfConnection management

        /// <summary>
        /// Registers the connection only after the client is wired, so FindConnection can later
        /// match it by its client.
        /// </summary>
        public static void OcfConnectTo(this ConceptContainer container, OcfConnection connection, OcfThread thread = null, string ocfNamespace = null)
        {
            container.OcfConnectTo(connection.IOcfClient, thread, ocfNamespace);
            OcfRegistry.Connect(connection);
        }

        /// <summary>
        /// OcfRegistry.Connect throws OcfException if the container is already bound to a different
        /// connector. Only when a thread is given is the connector recorded in Connectors and added
        /// to that thread; otherwise it is only registered.
        /// </summary>
        public static void OcfConnectTo(this ConceptContainer container, IOcfClient ocfClient, OcfThread thread = null, string ocfNamespace = null)
        {
            var connector = new OcfConnector(container, ocfClient, ocfNamespace);
            OcfRegistry.Connect(container, connector);

            if (thread != null)
            {
                Connectors.Add(connector, thread);
                thread.AddConnector(connector);
            }
        }

        /// <summary>
        /// The connector is looked up before the registry entry is removed at the end, because
        /// afterwards GetConnectorOf would return null. Thread removal and Dispose happen only for
        /// connectors that were given a thread when connecting.
        /// </summary>
        public static void OcfDisconnect(this ConceptContainer container, OcfConnection connection = null)
        {
            if (connection != null)
                OcfRegistry.Disconnect(connection);

            // Looks up this exact container only, not its ancestors, so calling this on a nested
            // container finds no connector.
            var connector = OcfRegistry.GetConnectorOf(container);
            if (connector != null)
                if (Connectors.ContainsKey(connector))
                {
                    Connectors[connector].RemoveConnector(connector);
                    Connectors.Remove(connector);
                    connector.Dispose();
                }

            OcfRegistry.Disconnect(container);
        }

        /// <summary>
        /// Returns false with "Could not reach host" when evaluation yields null, for example when
        /// no valid connector is found up the chain.
        /// </summary>
        public static bool OcfRead(this ConceptContainer container, out string error)
        {
            var xds = new XmlDataStore();

            var messages = new MessageCollection();
            // Snapshot of the current XML, taken before anything is read, so a failed read can be
            // rolled back.
            var currentXml = container.ToString();

            try
            {
                var containerXml = container.OcfEvaluate("__xml__", null);
                if (containerXml != null)
                {
                    xds.Xml = containerXml;
                    container.ReadFrom(xds, PluginClassManager.AllFactories, messages);
                    // Any collected message counts as failure and becomes an OcfException, so the
                    // catch block restores the snapshot.
                    if (messages.Count > 0)
                        throw new OcfException(String.Format("Error reading component by Ocf;\n\n{0}", messages.Text));
                    error = string.Empty;
                    return true;
                }
                error = "Could not reach host";
                return false;
            }
            catch (OcfException ex)
            {
                // Only OcfException is caught; other exceptions leave the container as ReadFrom
                // left it. The messages produced by this restoring read are discarded.
                xds.Xml = currentXml;
                messages.Clear();
                container.ReadFrom(xds, PluginClassManager.AllFactories, messages);
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same read-and-rollback sequence as OcfRead, but failure is reported by rethrowing after
        /// the restore instead of through an error string.
        /// </summary>
        public static void CheckedOcfRead(this ConceptContainer container)
        {
            var xds = new XmlDataStore();

            var messages = new MessageCollection();
            var currentXml = container.ToString();
            try
            {
                var containerXml = container.OcfEvaluate("__xml__", null);

                xds.Xml = containerXml;
                container.ReadFrom(xds, PluginClassManager.AllFactories, messages);
                if (messages.Count > 0)
                    throw new OcfException(String.Format("Error reading component by Ocf;\n\n{0}", messages.Text));
            }
            catch (OcfException ex)
            {
                xds.Xml = currentXml;
                messages.Clear();
                container.ReadFrom(xds, PluginClassManager.AllFactories, messages);
                throw ex;
            }
        }

        /// <summary>
        /// Returns false only when no valid connector is found; exceptions from the client reach
        /// the caller.
        /// </summary>
        public static bool CheckedOcfWrite(this ConceptContainer container)
        {
            return container.OcfSetValue("__xml__", container.ToString());
        }


        /// <summary>
        /// Only OcfException is turned into an error string; other exceptions propagate.
        /// </summary>
        public static bool OcfWrite(this ConceptContainer container, out string error)
        {
            try
            {
                if (!container.OcfSetValue("__xml__", container.ToString()))
                {
                    error = "Could not reach host";
                    return false;
                }
                error = string.Empty;
                return true;
            }
            catch (OcfException ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// IsValid(false) returns the connector's cached flag and does not contact the host.
        /// </summary>
        public static bool OcfIsValid(this ConceptContainer container)
        {
            var connector = FindConnectorFor(container);
            return connector != null && connector.IsValid(false);
        }

        public static bool OcfIsValid(this IOcfClient client)
        {
            var connector = FindConnectorFor(client);
            return connector != null && connector.IsValid(false);
        }

        #endregion

        #endregion

        #region Registry management

        /// <summary>
        /// Maps each connector that was given a thread to that thread, so OcfDisconnect can remove
        /// it from the right one.
        /// </summary>
        static Dictionary<OcfConnector, OcfThread> _connectors;

        #endregion

        #region Container extensions

        static Dictionary<OcfConnector, OcfThread> Connectors
        {
            get
            {
                if (_connectors == null)
                    _connectors = new Dictionary<OcfConnector, OcfThread>();
                return _connectors;
            }
        }

        /// <summary>
        /// Returns null both when no valid connector exists and when GetMetaData throws, so callers
        /// cannot tell the two apart.
        /// </summary>
        public static IEnumerable<MetaDataMember> OcfGetMetaData(this ConceptContainer container)
        {
            IEnumerable<MetaDataMember> metadatas = null;
            var connector = FindConnectorFor(container);
            var isValid = connector != null && connector.IsValid(false);
            if (isValid)
            {
                try
                {
                    metadatas = FindOcfClientFor(container).GetMetaData();
                }
                catch
                {
                    metadatas = null;
                }
            }
            else
                return null;

            return metadatas;
        }

        /// <summary>
        /// Like the forwarding methods below, this acts only when the nearest connector up the
        /// chain reports cached validity, and otherwise returns null without contacting the host.
        /// </summary>
        public static IEnumerable<string> OcfEvaluateResults(this ConceptContainer container, string memberName, params object[] parameters)
        {
            var connector = FindConnectorFor(container);
            var isValid = connector != null && connector.IsValid(false);
            if (isValid)
            {
                var results = FindOcfClientFor(container).EvaluateResults(memberName, parameters);
                return results;
            }
            return null;
        }

        public static string OcfEvaluate(this ConceptContainer container, string memberName, params object[] parameters)
        {
            var connector = FindConnectorFor(container);
            var isValid = connector != null && connector.IsValid(false);
            if (isValid)
            {
                var result = FindOcfClientFor(container).Evaluate(memberName, parameters);
                return result;
            }
            return null;
        }

        public static void OcfExecute(this ConceptContainer container, string memberName, params object[] parameters)
        {
            var connector = FindConnectorFor(container);
            var isValid = connector != null && connector.IsValid(false);
            if (isValid)
                FindOcfClientFor(container).Execute(memberName, parameters);
        }

        public static IOcfClient OcfGetChild(this ConceptContainer container, string childName, bool forceBind)
        {
            var connector = FindConnectorFor(container);
            var isValid = connector != null && connector.IsValid(false);
            if (isValid)
                return FindOcfClientFor(container).GetChild(childName, forceBind);
            return null;
        }

        /// <summary>
        /// True means SetValue was called without throwing; it says nothing about whether the host
        /// accepted the value.
        /// </summary>
        public static bool OcfSetValue(this ConceptContainer container, string memberName, string value)
        {
            var connector = FindConnectorFor(container);
            var isValid = connector != null && connector.IsValid(false);
            if (isValid)
            {
                FindOcfClientFor(container).SetValue(memberName, value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike its neighbours this skips the validity check, and resolving the client may add it
        /// to the registry cache.
        /// </summary>
        public static string OcfGetName(this ConceptContainer container)
        {
            var client = FindOcfClientFor(container);
            return client != null ? client.Name : null;
        }

        /// <summary>
        /// Returns the parent of the client bound to this container, not that client itself.
        /// </summary>
        public static IOcfClient OcfGetContainer(this ConceptContainer container)
        {
            var connector = FindConnectorFor(container);
            var isValid = connector != null && connector.IsValid(false);
            if (isValid)
            {
                var client = FindOcfClientFor(container);
                return client.Container;
            }
            return null;
        }

        #endregion

        #region OcfClient extensions

        /// <summary>
        /// Queues the request on the nearest connector; the handler runs only when that queue is
        /// later drained. With no connector found the request is silently dropped.
        /// </summary>
        public static void GetMetadataAsync(this IOcfClient client, OcfMetadataHandler handler)
        {
            var connector = FindConnectorFor(client);
            if (connector != null)
                connector.GetMetadata(new OcfMetadataAsyncRequest(client, handler));
        }

        /// <summary>
        /// Compares by reference against the connections registered through the OcfConnection
        /// overload of OcfConnectTo.
        /// </summary>
        public static OcfConnection FindConnection(IOcfClient client)
        {
            foreach (var connection in OcfRegistry.Connections)
            {
                if (connection.IOcfClient == client)
                    return connection;
            }

            return null;
        }

        /// <summary>
        /// Walks up the client's Container chain until some connector has that client as its root.
        /// Example: client C3 inside C2 inside C1, with C1 the root client of connector K; C3 and
        /// C2 match nothing, C1 returns K.
        /// </summary>
        public static OcfConnector FindConnectorFor(IOcfClient client)
        {
            IOcfClient currentClient = client;
            OcfConnector connector = null;
            while (currentClient != null && connector == null)
            {
                connector = OcfRegistry.GetConnectorOf(currentClient);
                currentClient = currentClient.Container;
            }

            return connector;
        }

        /// <summary>
        /// Same upward walk over ConceptContainer.Container; the nearest registered ancestor, or
        /// the container itself, wins.
        /// </summary>
        public static OcfConnector FindConnectorFor(ConceptContainer container)
        {
            var currentContainer = container;
            OcfConnector connector = null;
            while (currentContainer != null && connector == null)
            {
                connector = OcfRegistry.GetConnectorOf(currentContainer);
                currentContainer = currentContainer.Container;
            }

            return connector;
        }

        #endregion

        public static IOcfClient FindOcfClientFor(OcfConceptMember property)
        {
            return FindOcfClientFor(property.Container);
        }


        /// <summary>
        /// Uses the cached client first. Otherwise it navigates from the connector's root client by
        /// the relative path and caches the result together with the connector, so disconnecting
        /// that connector purges it. A null result is not cached, so the next call tries again.
        /// </summary>
        static IOcfClient FindOcfClientFor(ConceptContainer container)
        {
            if (container != null)
            {
                IOcfClient client = OcfRegistry.GetOcfClientOf(container);
                if (client == null)
                {
                    OcfConnector connector = FindConnectorFor(container);
                    if (connector != null)
                    {
                        client = OcfUtils.GetChildByPath(connector.OcfClient, RelativePathToConnector(connector.Container, container), false);
                        OcfRegistry.Connect(container, client, connector);
                    }
                }

                return client;
            }

            return null;
        }

        /// <summary>
        /// Strips the root's path plus one separator character: for a root path of length 5 the
        /// result starts at index 6. The root itself gives an empty path, and a container whose
        /// path does not contain the root's path throws.
        /// </summary>
        static string RelativePathToConnector(ConceptContainer rootContainer, ConceptContainer container)
        {
            if (container.Path.Contains(rootContainer.Path))
            {
                if (rootContainer == container)
                    return string.Empty;
                return container.Path.Substring(rootContainer.Path.Length + 1);
            }

            throw new OcfException("The container is not in the root container. The path could not be resolved");
        }
    }
}
