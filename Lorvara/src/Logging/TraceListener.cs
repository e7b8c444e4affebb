/*
 * Base for listeners that receive each trace call as one message. The TraceData and TraceEvent
 * overrides let the framework's base implementations format the header and body through Write and
 * WriteLine. They collect that text in a per-thread StringBuilder and then hand the whole text,
 * with its event type, to the subclass's Trace. Write and WriteLine calls made outside those
 * methods go straight to Trace as Verbose messages.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Lorvara.Logging {
    public abstract class TraceListener : System.Diagnostics.TraceListener {
        /// <summary>
        /// ThreadStatic keeps trace calls running on different threads from mixing their text into
        /// one builder.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder Logger;

        protected abstract void Trace(TraceEventType eventType, string message);

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data) {
            Logger = new StringBuilder();
            try {
                base.TraceData(eventCache, source, eventType, id, data);
                Trace(eventType, Logger.ToString());
            } finally {
                // Cleared in finally, so after an exception later direct Write calls on this
                // thread reach Trace instead of a finished buffer.
                Logger = null;
            }
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data) {
            Logger = new StringBuilder();
            try {
                base.TraceData(eventCache, source, eventType, id, data);
                Trace(eventType, Logger.ToString());
            } finally {
                Logger = null;
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) {
            Logger = new StringBuilder();
            try {
                base.TraceEvent(eventCache, source, eventType, id, message);
                Trace(eventType, Logger.ToString());
            } finally {
                Logger = null;
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args) {
            Logger = new StringBuilder();
            try {
                base.TraceEvent(eventCache, source, eventType, id, format, args);
                Trace(eventType, Logger.ToString());
            } finally {
                Logger = null;
            }
        }

        public override void Write(string message) {
            if (Logger != null) {
                Logger.Append(message);
            } else
                Trace(TraceEventType.Verbose, message);
        }

        public override void WriteLine(string message) {
            if (Logger != null) {
                Logger.AppendLine(message);
            } else
                Trace(TraceEventType.Verbose, message);
        }
    }
}
