using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using Newtonsoft.Json;

using Lorvara.IO;

namespace Lorvara.Net
{
	/// <summary>
	/// Provides a stream based abstract HTTP implementation
	/// </summary>
	public class Http: Arpa
	{
		/// <summary>
		/// Gets the HTTP method
		/// </summary>
		public string Method { get; private set; }

		/// <summary>
		/// Gets the HTTP path
		/// </summary>
		public string Path { get; private set; }

		/// <summary>
		/// Gets the HTTP version
		/// </summary>
		public string Version { get; private set; }

		/// <summary>
		/// Gets the HTTP query string
		/// </summary>
		public NameValueCollection QueryString { get; private set; }

		/// <summary>
		/// Gets the HTTP request headers
		/// </summary>
		public QEncodingCollection RequestHeaders { get; private set; }

		/// <summary>
		/// Gets the HTTP respone headers
		/// </summary>
		public NameValueCollection ResponseHeaders { get; private set; }

		/// <summary>
		/// Gets the HTTP cookies
		/// </summary>
		public CookieCollection Cookies { get; private set; }

		/// <summary>
		/// Gets or sets the HTTP status class
		/// </summary>
		public int Status { get; set; }

		/// <summary>
		/// Gets or sets the HTTP status description
		/// </summary>
		public string StatusDescription { get; set; }


		/// <summary>
		/// Gets the HTTP request content type
		/// </summary>
		public string RequestContentType
		{
			get { return mRequestContentType ?? (mRequestContentType = new LoadOnceProperty<string>((string)RequestHeaders["Content-Type"])); }
		}
		LoadOnceProperty<string> mRequestContentType;

		/// <summary>
		/// Gets a value indicating whether the HTTP request is empty
		/// </summary>
		public bool RequestEmpty
		{
			// The request Lazy values are computed on first access and never reset.
			// InternalSetHeaders must run before any of them is read.
			get { return mRequestEmpty ?? (mRequestEmpty = new LoadOnceProperty<bool>(RequestContentLength < 0 && (string.IsNullOrEmpty(RequestTransferEncoding) || RequestTransferEncoding.Equals("none", StringComparison.InvariantCultureIgnoreCase)))); }
		}
		LoadOnceProperty<bool> mRequestEmpty;

		/// <summary>
		/// Gets the HTTP request content length
		/// </summary>
		public long RequestContentLength
		{
			// -1 means the header is absent or not an integer.
			get { return mRequestContentLength ?? (mRequestContentLength = new LoadOnceProperty<long>(Int64.TryParse((string)RequestHeaders["Content-Length"], NumberStyles.Integer, CultureInfo.InvariantCulture, out long length) ? length : -1)); }
		}
		LoadOnceProperty<long> mRequestContentLength;

		/// <summary>
		/// Gets a value indicating whether client is expecting 100-continue
		/// </summary>
		public bool RequestExpect100Continue
		{
			get { return mRequestExpect100Continue ?? (mRequestExpect100Continue = new LoadOnceProperty<bool>(string.Equals((string)RequestHeaders["Expect"], "100-continue", StringComparison.InvariantCultureIgnoreCase))); }
		}
		LoadOnceProperty<bool> mRequestExpect100Continue;

		/// <summary>
		/// Gets the transfer encoding
		/// </summary>
		public string RequestTransferEncoding
		{
			get { return mRequestTransferEncoding ?? (mRequestTransferEncoding = new LoadOnceProperty<string>((string)RequestHeaders["Transfer-Encoding"])); }
		}
		LoadOnceProperty<string> mRequestTransferEncoding;

		/// <summary>
		/// Gets a value indicating whether chunked HTTP transfer is in use
		/// </summary>
		public bool RequestChunked
		{
			get { return mRequestChunked ?? (mRequestChunked = new LoadOnceProperty<bool>(string.Equals(RequestTransferEncoding, "chunked", StringComparison.InvariantCultureIgnoreCase))); }
		}
		LoadOnceProperty<bool> mRequestChunked;


		/// <summary>
		/// Gets the HTTP request connection header
		/// </summary>
		public string RequestConnection
		{
			get { return mRequestConnection ?? (mRequestConnection = new LoadOnceProperty<string>((string)RequestHeaders["Connection"])); }
		}
		LoadOnceProperty<string> mRequestConnection;

		/// <summary>
		/// Gets or sets the HTTP respone content type
		/// </summary>
		public string ResponseContentType
		{
			get { return mResponseContentType ?? (mResponseContentType = new LoadOnceProperty<string>(ResponseHeaders["Content-Type"])); }
			// Clearing the cache makes the next get re-read the header.
			set { ResponseHeaders["Content-Type"] = value; mResponseContentType = null; }
		}
		LoadOnceProperty<string> mResponseContentType;

		/// <summary>
		/// Gets or sets the HTTP respone content length
		/// </summary>
		public long ResponseContentLength
		{
			get { return mResponseContentLength ?? (mResponseContentLength = new LoadOnceProperty<long>(Int64.TryParse(ResponseHeaders["Content-Length"], NumberStyles.Integer, CultureInfo.InvariantCulture, out long length) ? length : -1)); }
			set { ResponseHeaders["Content-Length"] = value.ToString(CultureInfo.InvariantCulture); mResponseContentLength = null; }
		}
		LoadOnceProperty<long> mResponseContentLength;

		/// <summary>
		/// Gets the HTTP respone content disposition
		/// </summary>
		public string ResponseContentDisposition
		{
			get { return mResponseContentDisposition ?? (mResponseContentDisposition = new LoadOnceProperty<string>(ResponseHeaders["Content-Disposition"])); }
			set { ResponseHeaders["Content-Disposition"] = value; mResponseContentDisposition = null; }
		}
		LoadOnceProperty<string> mResponseContentDisposition;

		/// <summary>
		/// Gets a value indicating whether the connection is kept alive
		/// </summary>
		public bool KeepAlive { get; private set; }


		bool mExpect100ContinueSent;

		long mNumberChunked, mNumberOfBytesRead;

		bool mChunkedEnd;

		bool mHeadersSent, mWritingHeader;

		MemoryStream mChunks;

		Cookie[] mRequestCookies;


		/// <summary>
		/// Initializes a new instance of the <see cref="T:Lorvara.Net.Http"/> class.
		/// </summary>
		/// <param name="strm">the stream</param>
		public Http(Stream strm): this(strm, false) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Lorvara.Net.Http"/> class.
		/// </summary>
		/// <param name="strm">the stream</param>
		/// <param name="ownsStream">set to <c>true</c> to own the stream</param>
		public Http(Stream strm, bool ownsStream): base(strm, ownsStream) { Init(); }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Lorvara.Net.Http"/> class.
		/// </summary>
		/// <param name="arpa">the interbuffer</param>
		public Http(Arpa arpa): base(arpa) { Init(); }

		/// <summary>
		/// Frees any unmanaged resources or anything else used by the Lorvara.IO.InterBuffer
		/// </summary>
		/// <param name="disposing">Set to <c>true</c> to free resources</param>
		protected override void Dispose(bool disposing)
		{
            // The chunk cache is discarded without being written. EnsureWriteContent must run
            // first, or a chunked response is never terminated.
            if (mChunks != null)
            {
                mChunks.Dispose();
                mChunks = null;
            }
            base.Dispose(disposing);
		}

		void Init()
		{
			ResponseHeaders = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
			// Stays 404 until a handler sets another status.
			Status = 404;
			StatusDescription = "Not Found";
		}


		/// <summary>
		/// Internaly sets the request method.
		/// </summary>
		public void InternalSetMethod(string method)
		{
			Method = method;
		}

		/// <summary>
		/// Internaly sets the request path and query string from the request target as sent.
		/// </summary>
		public void InternalSetPath(string path)
		{
			// For example, "a/b%20c?x=1" gives Path "/a/b c" and query x=1, and an empty path gives
			// "/". The query is split off before anything is decoded, and decoded once.
			if (String.IsNullOrEmpty(path)) path = "/";

			int i = path.IndexOf('?');
			if (i >= 0)
			{
				QueryString = HttpUtility.ParseQueryString(path.Substring(i + 1));
				path = path.Remove(i);
			}
			if (!path.StartsWith("/")) path = "/" + path;

			Path = Uri.UnescapeDataString(path);

			if (QueryString == null) QueryString = new NameValueCollection();
		}

		/// <summary>
		/// Internaly sets the request version.
		/// </summary>
		public void InternalSetVersion(string version)
		{
			Version = version;
		}

		/// <summary>
		/// Sets the request headers
		/// </summary>
		/// <param name="headers">the request headers</param>
		public void InternalSetHeaders(QEncodingCollection headers)
		{
			RequestHeaders = headers;

			Cookies = new CookieCollection();

			foreach (string cookieHeader in RequestHeaders.GetValues("Cookie").Select(x => ((string)x)?.Split(';')).SelectMany(x => x))
			{
				if (string.IsNullOrEmpty(cookieHeader)) continue;

				string cookieTrim = cookieHeader.Trim();
				int eqIndex = cookieTrim.IndexOf('=');
				if (eqIndex >= 0)
				{
					// Only the first '=' separates name from value, so values may contain '='. A
					// bare name gets a null value.
					Cookies.Add(new Cookie(cookieTrim.Remove(eqIndex), cookieTrim.Substring(eqIndex + 1)));
				}
				else if (!string.IsNullOrEmpty(cookieTrim))
				{
					Cookies.Add(new Cookie(cookieTrim, null));
				}
			}

			mRequestCookies = Cookies.Cast<Cookie>().ToArray();
		}

		/// <summary>
		/// Sets the response content type header.
		/// </summary>
		/// <param name="contentType">the MIME content type</param>
		/// <param name="encoding">the character encoding</param>
		public void SetResponseContentType(string contentType, Encoding encoding)
		{
			ContentType ct = new ContentType();
			ct.MediaType = contentType;
			// For example, UTF-8 gives "text/html; charset=utf-8".
			ct.CharSet = encoding.WebName;
			ResponseContentType = ct.ToString();
		}

		/// <summary>
		/// Sets the response content disposition
		/// </summary>
		/// <param name="filename">the filename</param>
		public void SetResponseFilename(string filename)
		{
			// The percent-escaped name is used both for filename* and as the plain fallback. For
			// example, "a b.txt" becomes "a%20b.txt".
			filename = Uri.EscapeDataString(filename);
			ResponseContentDisposition = "attachment; filename*=UTF-8''" + filename + "; filename=" + filename;
		}


		/// <summary>
		/// Drains any unread request body so that, on a kept-alive connection, the next request
		/// starts at the stream position. Only a declared Content-Length is checked. For chunked or
		/// empty requests the length is -1, so the check always passes.
		/// </summary>
		void EnsureReadContent()
		{
			this.CopyTo(Stream.Null);
			if (mNumberOfBytesRead < RequestContentLength) throw new Exception("Cannot read required bytes from stream");
		}

		/// <summary>
		/// Ensures the headers and any remaining chunked content are written.
		/// </summary>
		public void EnsureWriteContent()
		{
			// If nothing was written, headers go out with no data. On keep-alive this yields
			// Content-Length 0.
			EnsureHeadersSent(false);
			if (mChunks != null)
			{
				if (mChunks.Length > 0) WriteChunkCache();
				// The zero-size chunk followed by a blank line ends a chunked response.
				WriteChunksEnd();
				mChunks.Dispose();
				mChunks = null;
			}
		}

		void EnsureHeadersSent(bool hasData)
		{
			if (!mHeadersSent)
			{
				// The flag is set before the body is drained. The drain calls Read, which may
				// itself write the 100 Continue reply.
				mHeadersSent = true;
				EnsureReadContent();


				mWritingHeader = true;
				try
				{
					SendHeaders(hasData);
				}
				finally
				{
					mWritingHeader = false;
				}
			}
		}

		void SendHeaders(bool hasData)
		{
			// Any Connection value containing "close" disables keep-alive. So does a version that
			// is not above 1.0. For example, "HTTP/1.1" gives 1.1 and stays open, while "HTTP/1.0"
			// always closes.
			KeepAlive = !Regex.IsMatch(RequestConnection ?? string.Empty, "close", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			Match vm;
			if (KeepAlive)
			{
				vm = Regex.Match(Version, @"^HTTP/([0-9]+(?:\.[0-9]+)?)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				KeepAlive = vm.Success && System.Version.TryParse(vm.Groups[1].Value, out System.Version v) && v > new System.Version(1, 0);
			}
			if (KeepAlive)
			{
				ResponseHeaders["Connection"] = "keep-alive";
				// Chunked encoding is chosen only when the connection stays open, no
				// Content-Length was set, and body data is about to be written. With no data, an
				// explicit zero length lets the client see the end of the response.
				if (ResponseContentLength < 0)
				{
					if (hasData)
					{
						mChunks = new MemoryStream();
						ResponseHeaders["Transfer-Encoding"] = "chunked";
					}
					else
					{
						ResponseContentLength = 0;
					}
				}
			}
			else
			{
				ResponseHeaders["Connection"] = "close";
			}

			// The status line always claims HTTP/1.1, whatever version the request used.
			this.Write("HTTP/1.1");
			this.Write(" ");
			this.Write(Status.ToString(CultureInfo.InvariantCulture));
			this.Write(" ");
			this.WriteLine(StatusDescription);

			foreach (string k in ResponseHeaders.Keys)
			{
				string[] vs = ResponseHeaders.GetValues(k);
				if (vs != null)
				{
					foreach (string v in vs)
					{
						this.Write(k);
						this.Write(": ");
						this.WriteLine(v);
					}
				}
			}

			// Entries added to Cookies are sent; those parsed from the request are not sent back.
			foreach (Cookie cookie in Cookies)
			{
				if (mRequestCookies.Any(x => ReferenceEquals(x, cookie))) continue;
				this.Write("Set-Cookie");
				this.Write(": ");
				this.WriteLine(FormatCookie(cookie));
			}

			this.WriteLine();
		}


		// stream overrides

		/// <inheritdoc/>
		public override int Read(byte[] buffer, int offset, int count)
		{
			// With neither a length nor a transfer encoding, the body is treated as absent. No 100
			// Continue is ever sent in that case.
			if (RequestEmpty) return 0;

			// Sent once, before the first body read, and flushed so the client starts sending the
			// body.
			if (RequestExpect100Continue && !mExpect100ContinueSent)
			{
				mExpect100ContinueSent = true;
				mWritingHeader = true;
				try
				{
					this.WriteLine("HTTP/1.1 100 Continue");
					this.WriteLine();
					Flush();
				}
				finally
				{
					mWritingHeader = false;
				}
			}


			if (RequestChunked)
			{
				if (mChunkedEnd) return 0;

				// mNumberChunked is the running total of all chunk sizes, so a new size line is
				// due once the byte count reaches it. Every chunk after the first must be preceded
				// by the blank line ending the previous chunk.
				if (mNumberOfBytesRead >= mNumberChunked)
				{
					if ((mNumberChunked > 0) && (!String.IsNullOrEmpty(ReadLine()))) throw new Exception("Http protocol violation (chunks).");
                    // Chunk extensions after the size make this parse throw. With HexNumber, sizes
                    // with the top bit set parse as negative, e.g. "FFFFFFFF" gives -1.
                    int nl = Int32.Parse(ReadLine(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					if (nl < 0) throw new Exception("Http protocol violation (chunks).");
					if (nl == 0)
					{
						mChunkedEnd = true;
						while (!string.IsNullOrEmpty(ReadLine())) ;
						return 0;
					}
					mNumberChunked += nl; // prepare for next chunk
				}

				// Reads are capped at the current chunk or declared length, so bytes of a
				// following request are never consumed.
				long cbMax = mNumberChunked - mNumberOfBytesRead;
				if (count > cbMax)
				{
					count = (int)cbMax;
				}
			}
			else if (RequestContentLength >= 0)
			{
				if (mNumberOfBytesRead >= RequestContentLength) return 0;

				long cbMax = RequestContentLength - mNumberOfBytesRead;
				if (count > cbMax)
				{
					count = (int)cbMax;
				}
			}

			int cb = base.Read(buffer, offset, count);
			mNumberOfBytesRead += cb;

			return cb;
		}


		/// <inheritdoc/>
		public override void Write(byte[] buffer, int offset, int count)
		{
			// Header, chunk framing and 100 Continue output set this flag. Their writes then go
			// straight to the base stream instead of re-entering the header and chunk logic below.
			if (mWritingHeader)
			{
				base.Write(buffer, offset, count);
			}
			else
			{
				EnsureHeadersSent(true);
                if (mChunks == null)
                {
                    base.Write(buffer, offset, count);
                }
                else
				{
					// Writes of up to 1024 bytes are gathered, and the cache is sent as one chunk
					// once it exceeds 1024 bytes. A larger write flushes the cache first to keep
					// byte order, then goes out as its own chunk.
					if (count > 1024)
					{
                        if (mChunks.Length > 0) WriteChunkCache();
                        WriteChunks(buffer, offset, count);
                    }
					else
					{
                        mChunks.Write(buffer, offset, count);
                        if (mChunks.Length > 1024) WriteChunkCache();
                    }
                }
			}
		}

        void WriteChunks(byte[] buffer, int offset, int count)
        {
            mWritingHeader = true;
            try
            {
                this.WriteLine(count.ToString("X", CultureInfo.InvariantCulture));
                this.Write(buffer, offset, count);
                this.WriteLine();
            }
            finally
            {
                mWritingHeader = false;
            }
        }

        void WriteChunkCache()
		{
			mWritingHeader = true;
			try
			{
				// The chunk size is in hex; for example, 1100 cached bytes give "44C".
				this.WriteLine(mChunks.Length.ToString("X", CultureInfo.InvariantCulture));
				mChunks.Position = 0;
				mChunks.CopyTo(this);
				// Truncating keeps the same MemoryStream for later chunks.
				mChunks.SetLength(0);
				this.WriteLine();
			}
			finally
			{
				mWritingHeader = false;
			}
		}

		void WriteChunksEnd()
		{
			mWritingHeader = true;
			try
			{
				this.WriteLine("0");
				this.WriteLine();
			}
			finally
			{
				mWritingHeader = false;
			}
		}


		static string FormatCookie(Cookie cookie)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(cookie.Name).Append("=").Append(cookie.Value).Append(";");
			// Expires is written in UTC using the RFC 1123 "R" format. Path and Domain are never
			// written.
			if (cookie.Expires != DateTime.MinValue) sb.Append(" Expires=").Append(cookie.Expires.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture)).Append(";");
			if (cookie.Secure) sb.Append(" Secure;");
			if (cookie.HttpOnly) sb.Append(" HttpOnly;");
			return sb.ToString();
		}
	}
}
