/*
 * Runs a background worker thread that repeatedly services a list of OcfConnector objects. While a
 * connector is valid, each pass answers one dequeued metadata request, evaluates one queued read
 * and performs one queued write. When the connector is not valid, the pass empties its queues
 * instead. The thread starts from the constructor and loops until Stop; Suspend and Resume only
 * toggle whether Execute is called. The loop sleeps Interval milliseconds after a pass that did no
 * read or write, or while suspended. AddConnector, RemoveConnector and each whole pass lock the
 * connector list, and a DownTimer periodically calls IsValid(true) on connectors reporting
 * invalid. OcfThreads forwards suspend, resume and stop to every thread it holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Concept.Ocf;
using Concept.Model;
using Concept.Utils;
using Ocf;
using System.Globalization;

namespace Concept.Ocf
{
    [ConceptNameAttribute("Thread")]
    [ConceptLargeImageAttribute(typeof(OcfThread), "Images/OcfThread32x32.png")]
    [ConceptSmallImageAttribute(typeof(OcfThread), "Images/OcfThread16x16.png")]
    [ConceptVisibleAttribute(true)]
    public class OcfThread : ConceptComponent
    {
         // Event
        public static event OcfExceptionEventHandler UnhandledException;

        // References
        private List<OcfConnector> _connectors;
        /// <summary>
        /// Controls how often invalid connectors are retried; it is reset to
        /// IntervalBeforeReconnect after each retry round.
        /// </summary>
        private DownTimer _reconnectTimer;

        // The thread
        private Thread _thread;
        /// <summary>
        /// Set by Stop. The loop checks it only between passes, so a pass already running completes
        /// first.
        /// </summary>
        private bool _stopThread;
        private bool _isRunning;
        /// <summary>
        /// Cleared by Execute whenever a read or write happened, so the next pass starts without
        /// sleeping.
        /// </summary>
        private bool _mustSleep;
        /// <summary>
        /// Only advanced inside the debug output.
        /// </summary>
        private int _cycleCount;

        public OcfThread()
        {
            _connectors = new List<OcfConnector>();
            _reconnectTimer = new DownTimer();
            // Milliseconds passed to Thread.Sleep between idle passes.
            this.Interval = 10;
            this.IntervalBeforeReconnect = 1000;

            // Creates and starts the thread before Priority is set, because the Priority property
            // reads and writes the thread object.
            this.InitializeThread();

            this.Priority = ThreadPriority.Highest;
        }

        [ConceptSerialized]
        public int Interval { get; set; }

        [ConceptSerialized]
        public uint IntervalBeforeReconnect { get; set; }

        [ConceptSerialized]
        public ThreadPriority Priority
        {
            // Delegates to the thread object, so InitializeThread must have run first.
            get { return _thread.Priority; }
            set { _thread.Priority = value; }
        }

        public void Resume()
        {
            if (_thread != null)
            {
                // Only a flag: the thread keeps running while suspended and just sleeps on each
                // loop.
                _isRunning = true;
            }
        }

        public void Suspend()
        {
            if (_thread != null)
            {
                _isRunning = false;
            }
        }

        public void Stop()
        {
            lock (this)
            {
                _stopThread = true;
            }
        }

        public IEnumerable<OcfConnector> Connectors
        {
            get { return _connectors; }
        }

        public void AddConnector(OcfConnector connector)
        {
            // Connectors is the same list object, so this lock excludes a running Execute pass,
            // and an add or remove waits until that pass ends.
            lock (Connectors)
            {
                // Duplicates are ignored, so a connector is serviced at most once per pass.
                if (!Connectors.Contains(connector))
                {
                    _connectors.Add(connector);
                }
            }
        }

        public void RemoveConnector(OcfConnector connector)
        {
            lock (Connectors)
            {
                if (Connectors.Contains(connector))
                {
                    _connectors.Remove(connector);
                }
            }
        }

        internal void InitializeThread()
        {
            _stopThread = false;
            _isRunning = true;

            _thread = new Thread(new ThreadStart(this.ThreadLoop));
            _thread.Name = "Concept.OcfLoop Thread";
            _thread.Priority = this.Priority;
            // A background thread does not keep the process alive after the foreground threads
            // end.
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void ThreadLoop()
        {
            while (!_stopThread)
            {
                if (_isRunning)
                {
                    try
                    {
                        this.Execute();
                    }
                    catch (Exception ex)
                    {
                        // When no handler is subscribed the exception is traced and only the
                        // worker thread ends; the process keeps running.
                        if (UnhandledException != null)
                        {
                            UnhandledException(this, new EventArgs<Exception>(ex));
                        }
                        else
                        {
                            Trace.TraceError(ex.ToString());
                            return;
                        }
                    }
                }
           
                // Example: with Interval 10 and three reads queued on one valid connector, three
                // passes run back to back, each evaluating one read. The fourth pass finds nothing
                // and then sleeps 10 ms.
                if (_mustSleep || !_isRunning)
                {
                    Thread.Sleep(this.Interval);
                }
            }
        }

        protected virtual void Execute()
        {
            _mustSleep = true;//it will go to false when a Connector will execute OcfProperty reading

            if( OcfUtils.Debug) Console.WriteLine(String.Format("{0} : OcfThread > Execute loop with interval {1} ({2}).", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture), this.Interval.ToString(CultureInfo.InvariantCulture), (_cycleCount++).ToString(CultureInfo.InvariantCulture)));

            lock (Connectors)
            {
                foreach (OcfConnector connector in Connectors)
                {
                    if (OcfUtils.Debug) Console.WriteLine(String.Format("{0} : OcfThread > Proceed in connector {1}", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture), connector.Container.DisplayName));

                    if (connector.IsValid())
                    {
                        //MetaData request
                        OcfMetadataAsyncRequest metadataRequest = connector.DequeueMetadataRequest();
                        // Only one metadata request is handled per pass.
                        if (metadataRequest != null)
                        {
                            IEnumerable<MetaDataMember> metadata = new List<MetaDataMember>();

                            try
                            {
                                metadata = metadataRequest.Client.GetMetaData();
                            }
                            catch
                            {
                                // On failure, metadata stays the empty list and IsValid(true) is
                                // called on the connector.
                                connector.IsValid(true);
                            }
                            finally
                            {
                                // The handler runs in every case, with an empty list if the fetch
                                // failed, so the requester gets an answer.
                                metadataRequest.Handler(this, metadata);
                            }
                        }
                    }
                    else
                    {
                        // Empty metadata request queue
                        if (connector.IsInitialized)
                        {
                            // While the connector is invalid and initialized, every pending
                            // request is answered at once with an empty list rather than left
                            // waiting.
                            OcfMetadataAsyncRequest metadataRequest = connector.DequeueMetadataRequest();
                            while (metadataRequest != null)
                            {
                                metadataRequest.Handler(this, new List<MetaDataMember>());
                                metadataRequest = connector.DequeueMetadataRequest();
                            }
                        }
                    }

                    // Manage read
                    if (connector.IsValid())
                    {
                        //Read Watches
                        OcfConceptMember cpm = connector.DequeueForRead();
                        // Performing a read clears _mustSleep, so the loop goes straight into the
                        // next pass.
                        if (cpm != null)
                        {
                            if (OcfUtils.Debug) Console.WriteLine(String.Format("{0} : OcfThread > Reading {1}", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture), cpm.Path));
                            cpm.PerformEvaluate();
                            _mustSleep = false;
                        }
                        else if( OcfUtils.Debug) Console.WriteLine(String.Format("{0} : OcfThread > Dequeued a NULL property.", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
                    }


                    // When IsValid(false) reports false, the whole read queue is emptied in this
                    // pass. Members already in error are dequeued without being evaluated.
                    if (!connector.IsValid(false))
                    {
                        OcfConceptMember cpm = connector.DequeueForRead();
                        while (cpm != null)
                        {
                            if (!cpm.HasError)
                            {
                                cpm.PerformEvaluate();
                            }

                            cpm = connector.DequeueForRead();
                        }
                    }

                    // Manage write
                    if (connector.IsValid())
                    {
                        BaseOcfConceptProperty prop = connector.DequeueForWrite();

                        // At most one write happens per pass. A failed PerformSetValue calls
                        // IsValid(true) on the connector, and either outcome clears _mustSleep.
                        if (prop != null)
                        {
                            if (OcfUtils.Debug) Console.WriteLine(String.Format("{0} : OcfThread > Writting {1}", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture), prop.Path));
                            if (!prop.PerformSetValue())
                            {
                                 connector.IsValid(true);
                            }
                            _mustSleep = false;
                        }
                    }
                }
            }

            //Reconnect to OCF
            if (_reconnectTimer.Elapsed)
            {
                // When the timer elapses, each connector whose IsValid(false) is false gets
                // IsValid(true). The timer then restarts at IntervalBeforeReconnect, which is 1000
                // by default.
                lock (Connectors)
                {
                    foreach (OcfConnector connector in Connectors)
                    {
                        if (!connector.IsValid(false))
                        {
                            connector.IsValid(true);
                        }
                    }
                }
                this._reconnectTimer.Time = this.IntervalBeforeReconnect;
            }
        }
    }

    /// <summary>
    /// Stop only sets each thread's flag and does not wait for the thread to end.
    /// </summary>
    public class OcfThreads : ConceptDynamicList<OcfThread>
    {
        #region Public Methods

        public void SuspendAll()
        {
            foreach (OcfThread thread in base.Items)
            {
                thread.Suspend();
            }
        }

        public void ResumeAll()
        {
            foreach (OcfThread thread in base.Items)
            {
                thread.Resume();
            }
        }

        public void Stop()
        {
            foreach (OcfThread thread in base.Items)
            {
                thread.Stop();
            }
        }

        #endregion
    }
}
