/*
 * Hands signals of type F from any number of producers to one consumer loop through a bounded
 * queue. OnSignalToConnector, exposed as SignalHandlerToConnector, enqueues under SignalQueueLock
 * and pulses the waiting consumer. RunSignalConnector dequeues, calls the current handler under
 * SignalFromConnectorLock, empties the argument object, then waits on the state manager's
 * ReplaceActiveStateLock before taking the next item. The handler is replaced under the same lock,
 * so it cannot change while a dispatch is running.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    public class StmBaseSignalConnector<F> : IStmSignalConnector where F : EventAgrsLink<F>, new()
    {
        /// <summary>
        /// Guards the outgoing handler during both replacement and dispatch.
        /// </summary>
        private readonly object SignalFromConnectorLock = new object();
        /// <summary>
        /// Guards the queue and is the monitor that producers pulse and the consumer waits on.
        /// </summary>
        private readonly object SignalQueueLock = new object();

        private StmStateManager stateManager;
        private event StmSignalOutType<F> SignalFromConnector;
        public StmSignalOutType<F> SignalHandlerFromConnector
        {
            set
            {
                // A null value is ignored, so the existing handler stays in place.
                if (value != null)
                {
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 3010,
                        "SignalFromConnector set to {0}", value);
                    // Plain assignment replaces any previously attached handler, so only one
                    // handler is called per dispatch.
                    SignalFromConnector = value;
                }
            }
        }
        private int signalQueueLimit;
        private int signalInWaitInterval;
        private Queue<F> SignalFromConnectorQueue;
        public StmSignalInType<F> SignalHandlerToConnector { get; private set; }
        public delegate void SignalOutHandlerType(StmSignalOutType<F> targetSet);
        public SignalOutHandlerType SignalHandlerFromConnectorAsync { get; private set; }
        public StmBaseSignalConnector(StmStateManager stateManager, int signalQueueLimit, int signalInWaitInterval)
        {
            this.stateManager = stateManager;
            SignalFromConnectorQueue = new Queue<F>(signalQueueLimit);
            SignalHandlerFromConnectorAsync = new SignalOutHandlerType(OnSetSignalHandlerFromConnector);
            SignalHandlerToConnector = new StmSignalInType<F>(OnSignalToConnector);
            this.signalQueueLimit = signalQueueLimit;
            this.signalInWaitInterval = signalInWaitInterval;
        }
        private void OnSetSignalHandlerFromConnector(StmSignalOutType<F> targetSet)
        {
            if (targetSet != null)
            {
                lock(SignalFromConnectorLock)
                {
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 3011,
                        "SignalHandlerFromConnector set to {0}", targetSet);
                    SignalHandlerFromConnector = targetSet;
                }
            }
        }
        private void OnSignalToConnector(F args)
        {
            if (args == null)
                return;
            lock(SignalQueueLock)
            {
                // When the queue is full, the oldest item is dropped and emptied. For example,
                // with a limit of 3 and 3 items queued, the first is discarded, the new one is
                // appended, and the count stays 3.
                if (SignalFromConnectorQueue.Count >= signalQueueLimit)
                {
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 3001,
                        "{0} ConnectorQueue is at the limit of {1}", typeof(F), signalQueueLimit);
                    SignalFromConnectorQueue.Dequeue().SetEmpty();
                }
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 3012,
                    "SignalFromConnectorQueue.Enqueue");
                SignalFromConnectorQueue.Enqueue(args);
                Monitor.Pulse(SignalQueueLock);
            }
        }
        public void RunSignalConnector()
        {
            F outArgs = null;
            while (!stateManager.IsTerminating)
            {
                lock (SignalQueueLock)
                {
                    while (SignalFromConnectorQueue.Count == 0)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 3013,
                            "SignalFromConnectorQueue is empty");
                        // The timed wait lets the loop recheck IsTerminating every
                        // signalInWaitInterval, even if no producer ever pulses.
                        Monitor.Wait(SignalQueueLock, signalInWaitInterval);
                        if (stateManager.IsTerminating)
                            return;
                    }
                    outArgs = SignalFromConnectorQueue.Dequeue();
                }
                lock(SignalFromConnectorLock)
                {
                    if (SignalFromConnector != null)
                        SignalFromConnector(outArgs);
                    // The argument object is emptied after dispatch whether or not a handler was
                    // attached.
                    outArgs.SetEmpty();
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 3014,
                        "StmSignalConnector released args");
                }
                // Each further dispatch waits until ReplaceActiveStateLock is signaled.
                stateManager.ReplaceActiveStateLock.WaitOne();
            }
        }
    }
}
