/*
 * Reads HTTP requests off one connection, one after another, and hands each to a subclass handler.
 * The connection loop calls ProcessRequest until it returns false. That happens on a malformed
 * start line or header, on input that ends early, or when the finished response does not keep the
 * connection alive. The form-data variant keeps the read buffer so that, after the headers are
 * parsed, it can rewind and copy the header bytes after the start line, plus the rest of the
 * request, into a memory or temp-file stream. Form fields are then parsed lazily from that stream,
 * and each request's Http object is disposed with its streams before the next request is read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;

using Lorvara.Net.Web;

namespace Lorvara.Net {
    public abstract class HttpServer : ArpaServer {
        /// <summary>
        /// Handler for one parsed request; it runs inside the using block of ProcessRequest, so the
        /// Http object it receives is disposed once it returns.
        /// </summary>
        protected abstract void ProcessAsync(Socket sock, Http http);

        protected virtual Http Create(Arpa arpa) {
            return new Http(arpa);
        }

        protected override void ProcessAsync(Socket sock, Arpa arpa) {
            // Each pass handles one request on the same connection; the loop body is empty because
            // ProcessRequest does all the work and its result alone decides whether another
            // request is read.
            while (ProcessRequest(sock, arpa)) {
            }
        }

        protected virtual bool ProcessRequest(Socket sock, Arpa arpa) {
            if (arpa.CanTimeout) {
                // Set before every request, so where the stream supports timeouts, each request,
                // including the wait for the next one on a kept-alive connection, gets a 30000 ms
                // read limit.
                arpa.ReadTimeout = 30000;
            }

            // Early check before the full line is read: the text GetString returns after moving
            // forward one byte must be only letters a-z in either case or digits, otherwise the
            // connection is dropped.
            if (!arpa.Forward(1) || !Regex.IsMatch(arpa.GetString(), "^[0-9a-z]+$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)) {
                return false;
            }

            // Repeats the check on the text up to the first space (byte 32), so a method token
            // with any other character, or a line with no space, ends the connection.
            if (!arpa.Goto(new byte[]{ 32 }) || !Regex.IsMatch(arpa.GetString(), "^[0-9a-z]+$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)) {
                return false;
            }

            string line = arpa.ReadLine();
            if (line == null) {
                return false;
            }

            // Exactly three parts are required, e.g. "GET /a HTTP/1.1"; a double space or a path
            // containing a space gives a different count and rejects the request.
            string[] startline = line.Split(new char[]{ ' ' });
            if (startline.Length != 3) {
                return false;
            }

            QEncodingCollection headers = new QEncodingCollection();
            line = arpa.ReadHeader();
            // The empty line ends the header block; null means the input ended first, which drops
            // the request.
            while (line != string.Empty) {
                if (line == null) {
                    return false;
                }

                int offset = line.IndexOf(':');
                // Lines with no colon, or with one at position 0, are skipped; the value loses
                // only leading spaces and tabs, so "Host:  x" gives name "Host" and value "x".
                if (offset > 0) {
                    headers.Add(line.Remove(offset), (QEncodingString)line.Substring(offset + 1).TrimStart(new char[]{ ' ', '\t' }));
                }

                line = arpa.ReadHeader();
            }

            // Create lets a subclass supply its own Http type; the using block disposes it whether
            // the handler returns or throws.
            using (Http http = Create(arpa)) {
                // Method and version are upper-cased with the invariant culture; the path is
                // stored as received.
                http.InternalSetMethod(startline[0].ToUpperInvariant());
                http.InternalSetPath(startline[1]);
                http.InternalSetVersion(startline[2].ToUpperInvariant());
                http.InternalSetHeaders(headers);

                ProcessAsync(sock, http);

                // Runs after the handler so any unwritten response content is finished before
                // KeepAlive decides whether the loop continues.
                http.EnsureWriteContent();

                return http.KeepAlive;
            }
        }
    }

    public abstract class HttpServerWithFormData : HttpServer {
        /// <summary>
        /// Receives the request after its raw bytes are captured and form access is ready.
        /// </summary>
        protected abstract void ProcessAsync(Socket sock, HttpWithFormData http);

        protected virtual Stream CreateTempStream(Socket sock, Http http) {
            // The replayed headers are stored even with no body. An unknown length (negative) or
            // anything over 1 MiB (65536 * 16 = 1048576 bytes) goes to a temp file that is
            // deleted on close. Anything smaller stays in memory.
            if (http.RequestContentLength < 0 || http.RequestContentLength > 65536 * 16) {
                // Up to three attempts, each with a new temp name; an IOException is ignored, and
                // after the third failure a general exception is thrown.
                for (int x = 0; x < 3; x++) {
                    try {
                        return new FileStream(Path.GetTempFileName(), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                    } catch (IOException) {
                    }
                }

                throw new Exception("Cannot create temp file.");
            }

            return new MemoryStream();
        }

        protected override Http Create(Arpa arpa) {
            return new HttpWithFormData(arpa);
        }

        protected override bool ProcessRequest(Socket sock, Arpa arpa) {
            // Keeping the buffer leaves the already parsed start line and header bytes available,
            // which the rewind in ProcessAsync depends on.
            arpa.KeepBuffer = true;

            try {
                return base.ProcessRequest(sock, arpa);
            } finally {
                // Runs whether the request succeeds or throws, so the buffer kept above always
                // goes through ForceOptimize before the next request.
                arpa.ForceOptimize();
            }
        }

        protected override void ProcessAsync(Socket sock, Http http) {
            http.KeepBuffer = false;

            HttpWithFormData context = (HttpWithFormData)http;
            Stream dataStream = CreateTempStream(sock, http);
            try {
                // BufferSkip is captured before Reset; after Reset and ReadLine pass the start
                // line again, the bytes between the two positions are copied out, e.g. 220 before
                // and 18 after gives 202 bytes, and CopyTo then appends what follows.
                int offset = http.BufferSkip;

                http.Reset();
                http.ReadLine();

                dataStream.WriteBytes(http.PeekBytes(offset - http.BufferSkip, true));
                http.CopyTo(dataStream);

                // Rewinds so the multipart parser starts at the first captured byte.
                dataStream.Position = 0;
            } catch (Exception) {
                // Until InternalSetDataStream hands the stream to the context, nothing else
                // disposes it, so a failed copy closes it here before rethrowing; a temp file is
                // deleted on close.
                dataStream.Dispose();
                throw;
            }

            context.InternalSetDataStream(dataStream);

            ProcessAsync(sock, context);
        }
    }

    public class HttpWithFormData : Http {
        public HttpWithFormData(Arpa arpa) : base(arpa) {
        }

        public IFormData FormData { get; private set; }
        public Stream DataStream { get; private set; }
        public MultipartFormData Content { get; private set; }

        /// <summary>
        /// FormData is disposed first because it disposes Content, the parser over DataStream; the
        /// stream is closed afterwards.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (FormData != null) {
                FormData.Dispose();
                FormData = null;
            }

            if (DataStream != null) {
                DataStream.Dispose();
                DataStream = null;
            }

            base.Dispose(disposing);
        }

        public void InternalSetDataStream(Stream strm) {
            DataStream = strm;
            Content = new MultipartFormData(DataStream, false);

            // Only this exact text, ignoring case, selects URL-encoded parsing; any other value,
            // including one with parameters such as a charset, uses the multipart lookup.
            if (string.Equals(RequestContentType, "application/x-www-form-urlencoded", StringComparison.InvariantCultureIgnoreCase)) {
                FormData = new UrlEncodedDict(Content);
            } else {
                FormData = new FormDataDict(Content);
            }
        }

        public interface IFormData : IDisposable {
            bool ContainsKey(string key);
            string this[string key] { get; }
        }

        private class FormDataDict : IDisposable, IFormData {
            private MultipartFormData mPart;
            private ConcurrentDictionary<string, FormItem> mDict;

            public FormDataDict(MultipartFormData part) {
                mPart = part;
                mDict = new ConcurrentDictionary<string, FormItem>(StringComparer.InvariantCultureIgnoreCase);
            }

            ~FormDataDict() {
                Dispose(false);
            }

            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing) {
                if (mPart != null) {
                    mPart.Dispose();
                    mPart = null;
                }
            }

            private FormItem GetItem(string key) {
                // When several parts share a name, the first one wins; no match gives an item
                // wrapping null.
                return new FormItem(mPart.FormData.FirstOrDefault(y => string.Equals(y.Name, key, StringComparison.InvariantCultureIgnoreCase)));
            }

            public bool ContainsKey(string key) {
                // One item is created and cached per key, including missing keys, so later lookups
                // skip the part scan; the cache ignores case, as the scan does.
                return mDict.GetOrAdd(key, x => this.GetItem(x)).HasKey;
            }

            public string this[string key] {
                get {
                    return mDict.GetOrAdd(key, x => this.GetItem(x)).GetData();
                }
            }

            private class FormItem {
                private InternetMessagePart mPart;
                private bool mRetrieved;
                private string mValue;

                public FormItem(InternetMessagePart part) {
                    mPart = part;
                }

                public bool HasKey => mPart != null;

                public string GetData() {
                    // The flag, not mValue, records the read, so a null result is cached too and
                    // GetContentString runs at most once per item.
                    if (!this.mRetrieved) {
                        this.mRetrieved = true;
                        this.mValue = mPart?.GetContentString();
                    }

                    return this.mValue;
                }
            }
        }

        private class UrlEncodedDict : IDisposable, IFormData {
            private InternetMessagePart mPart;
            private NameValueCollection mDict;

            public UrlEncodedDict(InternetMessagePart part) {
                mPart = part;
            }

            ~UrlEncodedDict() {
                Dispose(false);
            }

            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing) {
                if (mPart != null) {
                    mPart.Dispose();
                    mPart = null;
                }
            }

            private void EnsureItems() {
                if (mDict == null) {
                    // Parsed on first use only; with no part the text is empty, so every lookup
                    // finds nothing.
                    mDict = HttpUtility.ParseQueryString(mPart?.GetContentString() ?? string.Empty);
                }
            }

            public bool ContainsKey(string key) {
                EnsureItems();
                return mDict.AllKeys.Contains(key, StringComparer.InvariantCultureIgnoreCase);
            }

            public string this[string key] {
                get {
                    EnsureItems();
                    // NameValueCollection joins repeated keys with commas, so "a=1&a=2" returns
                    // "1,2"; a missing key returns null.
                    return mDict[key];
                }
            }
        }
    }
}
