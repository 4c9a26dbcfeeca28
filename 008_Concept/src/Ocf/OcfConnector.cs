/*
 * Per-container link to one Ocf client that buffers work in four FIFO queues: normal reads,
 * priority reads, writes and metadata requests. Producers enqueue through Read, Write and
 * GetMetadata, and a consumer drains them through the internal Dequeue methods. Each queue is
 * locked on itself and refuses an item that is already queued. Validity is cached: only
 * IsValid(true) contacts the client, by calling GetMetaData, and then updates the flag, the last
 * exception and LastExceptionMessage, which raises PropertyChanged. Dispose only raises the
 * Disposed event.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Concept.Model;
using Ocf;

#endregion

namespace Concept.Ocf
{
    public class OcfConnector : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Message shown until the first forced bind replaces it.
        /// </summary>
        private const string DefaultNeverEvaluatedMessage = "OcfConnector has never been connected";
        public const  string LastExceptionMessagePropertyName = @"LastExceptionMessage";

        private string _lastExceptionMessage;


        /// <summary>
        /// _isValid starts false, so every IsValid(false) call returns false until a forced bind
        /// succeeds.
        /// </summary>
        public OcfConnector(ConceptContainer container, IOcfClient ocfClient, string ocfNamespace = null)
        {
            _variableToRead = new Queue<OcfConceptMember>();
            _variableToWrite = new Queue<BaseOcfConceptProperty>();
            _metadataRequests = new Queue<OcfMetadataAsyncRequest>();
            _variableToReadWithPriority = new Queue<OcfConceptMember>();

            Namespace = ocfNamespace;
            Container = container;
            OcfClient = ocfClient;
            _isValid = false;
            LastExceptionMessage = DefaultNeverEvaluatedMessage;
        }

        public ConceptContainer Container { get; private set; }

        public IOcfClient OcfClient { get; private set; }

        public string Namespace { get; private set; }

        public string LastExceptionMessage
        {
            get { return _lastExceptionMessage; }
            set
            {
                // Notifies only on an actual change; assigning the same message twice raises
                // PropertyChanged once.
                if (_lastExceptionMessage != value)
                {
                    _lastExceptionMessage = value;
                    DoPropertyChanged(LastExceptionMessagePropertyName);
                }
            }
        }

        /// <summary>
        /// Without forceBind this only returns the cached flag. A forced bind runs under a lock on
        /// the instance, so concurrent binds are serialised. Success clears the error state, any
        /// exception marks the connector invalid and records the exception, and IsInitialized
        /// becomes true after the first forced call whatever its outcome.
        /// </summary>
        public bool IsValid(bool forceBind = false)
        {
            if (forceBind)
            {
                lock (this)
                {
                    if (OcfClient != null)
                    {
                        try
                        {
                            OcfClient.GetMetaData(); //force bind;
                            _isValid = true;
                            LastException = null;
                            LastExceptionMessage = string.Empty;
                        }
                        catch (Exception ex)
                        {
                            _isValid = false;
                            LastException = ex;
                            LastExceptionMessage = ex.Message;
                        }
                    }
                    else
                    {
                        _isValid = false;
                        LastExceptionMessage = "OcfClient of the OcfConnector cannot be null";
                    }

                    if (!IsInitialized) IsInitialized = true;
                }
            }

            return _isValid;
        }


        #region Events

        EventHandler _disposed;
        /// <summary>
        /// Lock-free subscription: it combines the handler with a snapshot, swaps it in with
        /// CompareExchange and retries if another thread changed the field in between.
        /// </summary>
        public event EventHandler Disposed
        {
            add
            {
                EventHandler old;
                EventHandler cur = _disposed;
                do
                {
                    old = cur;
                    EventHandler @new = (EventHandler)Delegate.Combine(old, value);
                    cur = Interlocked.CompareExchange(ref _disposed, @new, old);
                } while (cur != old);
            }

            remove
            {
                EventHandler old;
                EventHandler cur = _disposed;
                do
                {
                    old = cur;
                    EventHandler @new = (EventHandler)Delegate.Remove(old, value);
                    cur = Interlocked.CompareExchange(ref _disposed, @new, old);
                } while (cur != old);
            }
        }

        #endregion

        /// <summary>
        /// Only notifies subscribers; the queues and the client are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (_disposed != null) _disposed(this, EventArgs.Empty);
        }

        #region Connection Queuing

        /// <summary>
        /// The duplicate check is a linear scan, so a property written several times before it is
        /// dequeued sits in the queue only once.
        /// </summary>
        internal void Write(BaseOcfConceptProperty property)
        {
            lock (_variableToWrite)
            {
                if (!_variableToWrite.Contains(property))
                {
                    _variableToWrite.Enqueue(property);
                }
            }
        }

        /// <summary>
        /// hasPriority picks the queue. Each queue is checked separately, so the same member can
        /// sit in both at once.
        /// </summary>
        internal void Read(OcfConceptMember property, bool force = false, bool hasPriority = false)
        {
            if (hasPriority)
            {
                lock (_variableToReadWithPriority)
                {
                    if (!_variableToReadWithPriority.Contains(property))
                    {
                        _variableToReadWithPriority.Enqueue(property);
                    }
                }
            }
            else
            {
                lock (_variableToRead)
                {
                    if (!_variableToRead.Contains(property))
                    {
                        _variableToRead.Enqueue(property);
                    }
                }
            }
        }

        /// <summary>
        /// Requests are deduplicated by client reference; a second request for a queued client is
        /// dropped along with its handler.
        /// </summary>
        public void GetMetadata(OcfMetadataAsyncRequest request)
        {
            var alreadyRequested = false;
            lock (_metadataRequests)
            {
                foreach (var r in _metadataRequests)
                {
                    if (r.Client == request.Client)
                    {
                        alreadyRequested = true;
                        break;
                    }
                }

                if (!alreadyRequested)
                    _metadataRequests.Enqueue(request);
            }
        }

        #endregion

        #region Internal

        internal bool IsInitialized { get; private set; }

        Exception LastException { get; set; }

        /// <summary>
        /// Returns null when the queue is empty instead of waiting.
        /// </summary>
        internal OcfMetadataAsyncRequest DequeueMetadataRequest()
        {
            lock (_metadataRequests)
            {
                if (_metadataRequests.Count > 0)
                    return _metadataRequests.Dequeue();
                return null;
            }
        }


        internal BaseOcfConceptProperty DequeueForWrite()
        {
            lock (_variableToWrite)
            {
                if (_variableToWrite.Count > 0)
                    return _variableToWrite.Dequeue();
                return null;
            }
        }


        /// <summary>
        /// Priority reads are served until that queue is empty before any normal read; null means
        /// both queues are empty.
        /// </summary>
        internal OcfConceptMember DequeueForRead()
        {
            lock (_variableToReadWithPriority)
            {
                if (_variableToReadWithPriority.Count > 0)
                    return _variableToReadWithPriority.Dequeue();
            }

            lock (_variableToRead)
            {
                if (_variableToRead.Count > 0)
                    return _variableToRead.Dequeue();
            }

            return null;
        }

        #endregion

        #region BlackMagic

        readonly Queue<OcfConceptMember> _variableToRead;
        readonly Queue<OcfConceptMember> _variableToReadWithPriority;
        readonly Queue<BaseOcfConceptProperty> _variableToWrite;
        readonly Queue<OcfMetadataAsyncRequest> _metadataRequests;
        /// <summary>
        /// Written only by IsValid(true); read by every IsValid call.
        /// </summary>
        bool _isValid;

        #endregion


        #region INotifyPropertyChanged Members

        PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Same compare-and-swap retry pattern as Disposed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                var old = _propertyChanged;
                var cur = _propertyChanged;
                do
                {
                    old = cur;
                    var @new = (PropertyChangedEventHandler)Delegate.Combine(old, value);
                    cur = Interlocked.CompareExchange(ref _propertyChanged, @new, old);
                } while (cur != old);
            }

            remove
            {
                var old = _propertyChanged;
                var cur = _propertyChanged;
                do
                {
                    old = cur;
                    var @new = (PropertyChangedEventHandler)Delegate.Remove(old, value);
                    cur = Interlocked.CompareExchange(ref _propertyChanged, @new, old);
                } while (cur != old);
            }
        }

        #endregion

        protected void DoPropertyChanged(string name)
        {
            if (_propertyChanged != null) _propertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
