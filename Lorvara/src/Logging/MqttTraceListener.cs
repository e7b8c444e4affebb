/*
 * Forwards trace messages to an MQTT broker through a queue, so tracing callers do not wait on the
 * network. Trace enqueues a message and starts a background publish pass. PublishWork drains the
 * queue in order, drops messages older than a minute, and stops at the first failed publish so the
 * rest wait for a later pass. Setting Broker or losing the connection runs ReconnectWork. That
 * method connects and then publishes the backlog, or retries after 30 seconds on an unlisted
 * error. Clearing Broker, or disposing, makes the listener unusable, which stops both enqueuing
 * and publishing.
 */
using Lorvara.Net.Web;
using Lorvara.Threading;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Lorvara.Logging {
    public class MqttTraceListener : TraceListener {
        private class MqttPublish {
            public string Topic;
            public string Message;
            public System.DateTime Created;
        }

        private string mBroker;
        private MqttClient mMqttClient;
        private EnterLeaveLock mReconnector;
        private EnterLeaveLock mPublisher;
        private ConcurrentQueue<MqttPublish> mQueue;
        /// <summary>
        /// Weak reference captured by the delayed retry, so a pending timer does not keep the
        /// listener alive.
        /// </summary>
        private System.WeakReference<MqttTraceListener> mRef;

        public MqttTraceListener() {
            mMqttClient = new MqttClient(System.Guid.NewGuid().ToString("N"));
            mMqttClient.Disconnected += MqttClient_Disconnected;
            mReconnector = new EnterLeaveLock(1);
            mPublisher = new EnterLeaveLock(2);
            mQueue = new ConcurrentQueue<MqttPublish>();
            mRef = new System.WeakReference<MqttTraceListener>(this);
        }

        public MqttTraceListener(string broker) : this() {
            Broker = broker;
        }

        public MqttTraceListener(string broker, string topic) : this(broker) {
            Topic = topic;
        }

        private bool Usable {
            get { return !string.IsNullOrEmpty(mBroker); }
        }

        /// <summary>
        /// Each assignment starts a reconnect on a thread-pool task; a null or empty value leads to
        /// a disconnect instead.
        /// </summary>
        public string Broker { get { return mBroker; } set { mBroker = value; Task.Run(Reconnect); } }
        public string Topic { get; set; }

        private void MqttClient_Disconnected(MqttClient obj) {
            Reconnect();
        }

        private void Reconnect() {
            mReconnector.Run(ReconnectWork);
        }

        private void ReconnectGCSafe() {
            var wr = mRef;
            // Only the weak reference is captured. The static overload does nothing once the
            // listener has been collected.
            Task.Delay(30000).ContinueWith(x => ReconnectGCSafe(wr));
        }

        private static void ReconnectGCSafe(System.WeakReference<MqttTraceListener> arg) {
            MqttTraceListener tr;
            if (arg.TryGetTarget(out tr)) {
                tr.Reconnect();
            }
        }

        private void ReconnectWork() {
            if (Usable) {
                // Argument, disposal, null-reference and URI-format errors end the attempt without
                // a retry. Any other exception schedules another attempt 30 seconds later.
                try {
                    mMqttClient.Connect(mBroker);
                    Task.Run(Publish);
                } catch(System.ArgumentException) {
                } catch(System.ObjectDisposedException) {
                } catch(System.NullReferenceException) {
                } catch(System.UriFormatException) {
                } catch (System.Exception) {
                    ReconnectGCSafe();
                }
            } else
                mMqttClient.Disconnect();
        }

        private void Publish() {
            mPublisher.Run(PublishWork);
        }

        private void PublishWork() {
            while (Usable && mQueue.Count > 0) {
                MqttPublish publ;
                if (mQueue.TryPeek(out publ)) {
                    // Messages created more than a minute ago are dequeued without being sent.
                    if (publ.Created > System.DateTime.Now.AddMinutes(-1)) {
                        try {
                            mMqttClient.Publish(publ.Topic, publ.Message, MqttQoS.AtLeastOnce);
                        } catch (System.Exception) {
                            // Leaving here keeps the failed message at the head of the queue. It
                            // is tried first on the next pass, provided it is still under a minute
                            // old.
                            break;
                        }
                    }

                    // Removes the head only after it has been handled, whether it was sent or
                    // skipped as expired.
                    mQueue.TryDequeue(out publ);
                }
            }
        }

        /// <summary>
        /// Close and Dispose end the connection; nothing is sent or reconnected after that.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                mBroker = null;
                mMqttClient.Disconnected -= MqttClient_Disconnected;
                mMqttClient.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void Trace(TraceEventType eventType, string message) {
            try {
                // The 65535 cap drops new messages while the broker is unreachable, so the queue
                // cannot grow without limit.
                if (Usable && mQueue.Count < 65535) {
                    var tp = string.IsNullOrEmpty(Topic) ? "Trace" : Topic;

                    mQueue.Enqueue(new MqttPublish {
                        Topic = tp,
                        Message = message,
                        Created = System.DateTime.Now
                    });

                    Task.Run(Publish);
                }
            } catch (System.Exception) {
            }
        }
    }
}
