using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Lorvara.Net
{
	/// <summary>
	/// A part in a MIME message (recursive structure).
	/// </summary>
	public class InternetMessagePart : InternetPart
	{
		protected readonly static byte[] DOUBLEDASH = new byte[] { (byte)'-', (byte)'-' };
		protected readonly static byte[] CRLFDOT = new byte[] { (byte)'\r', (byte)'\n', (byte)'.' };

		protected readonly static char[] TRIM_CONTENT_ID = new char[] { '\'', '"', ' ', '\t', '<', '>' };

		/// <summary>
		/// Flags
		/// </summary>
		protected bool mDeepInspection;

		/// <summary>
		/// Encoding
		/// </summary>
		private Encoding mEncoding;

		/// <summary>
		/// Content type
		/// </summary>
		private bool mHasContentType;
		private string mContentType;

		/// <summary>
		/// Content transfer encoding
		/// </summary>
		private bool mHasContentTransferEncoding;
		private string mContentTransferEncoding;

		/// <summary>
		/// Boundary
		/// </summary>
		private bool mHasBoundary;
		private string mBoundary;

		/// <summary>
		/// Flags
		/// </summary>
		private bool? mIsAttachment;
		private bool? mIsInline;
		private bool? mIsApplication;
		private bool? mIsAudio;
		private bool? mIsVideo;
		private bool? mIsImage;
		private bool? mIsModel;
		private bool? mIsMultipart;
		private bool? mIsMultipartAlternative;
		private bool? mIsText;
		private bool? mIsPlainText;
		private bool? mIsHtmlText;
		private bool? mIsRfc822;

		/// <summary>
		/// Filename
		/// </summary>
		private bool mHasFilename;
		private string mFilename;

		/// <summary>
		/// Content-Id
		/// </summary>
		private bool mHasContentId;
		private string mContentId;

		/// <summary>
		/// Form data
		/// </summary>
		private bool? mIsFormData;

		/// <summary>
		/// Name
		/// </summary>
		private bool mHasName;
		private string mName;

		/// <summary>
		/// All parts, including this one
		/// </summary>
		private bool mHasAllParts;
		private InternetMessagePart[] mAllParts;
		
		/// <summary>
		/// Constructs a message part from a stream
		/// </summary>
		/// <param name="strm">The stream</param>
		/// <param name="deep">Enables deep-inspection of nested RFC822</param>
		public InternetMessagePart(Stream strm, bool deep = false) : this(new Lorvara.IO.ReadOnlySectionStream(strm), deep)
		{ }

		/// <summary>
		/// Constructs a message part from a section of a stream
		/// </summary>
		/// <param name="section">The section</param>
		/// <param name="deep">Enables deep-inspection of nested RFC822</param>
		protected InternetMessagePart(Lorvara.IO.ReadOnlySectionStream section, bool deep = false) : base(section)
		{
			// create header collection
			this.Headers = new QEncodingCollection();

			this.mDeepInspection = deep;

			// parse message
			this.Parse();
		}

		/// <summary>
		/// The headers
		/// </summary>
		public QEncodingCollection Headers
		{
			private set;
			get;
		}

		/// <summary>
		/// The parts contained within this part
		/// </summary>
		public InternetMessagePart[] Parts
		{
			private set;
			get;
		}

		/// <summary>
		/// Disposes it
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// dispose parts too
			if (Parts != null)
			{
				foreach (InternetMessagePart part in Parts)
				{
					// Child parts are disposed first and Parts is cleared so a second Dispose does
					// not touch them again.
					part.Dispose();
				}

				this.Parts = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the encoding
		/// </summary>
		public Encoding Encoding
		{
			get
			{
				// The charset is looked up once and cached; an unknown or unsupported charset
				// falls back to the default below instead of throwing.
				// Form fields without a charset are UTF-8, as browsers send them; mail text is ASCII.
				return (this.mEncoding == null) ? this.RetrieveEncoding(this.IsFormData ? Encoding.UTF8 : Encoding.ASCII) : this.mEncoding;
			}
		}

		/// <summary>
		/// Retrieves the encoding
		/// </summary>
		protected virtual Encoding RetrieveEncoding(Encoding encoding)
		{
			try
			{
				// parse
				string charset = InternetPart.ParseHeaderAttribute(this.Headers["content-type"], "charset");

				// set encoding
				if (charset != null)
				{
					// Encoding.GetEncoding throws for an unknown name, which the catch turns into
					// the default encoding.
					this.mEncoding = Encoding.GetEncoding(charset);
				}

				// set default encoding
				if (this.mEncoding == null)
				{
					this.mEncoding = encoding;
				}
			}
			catch (Exception)
			{
				// set default encoding
				this.mEncoding = encoding;
			}

			// return
			return this.mEncoding;
		}

		/// <summary>
		/// Gets the content type
		/// </summary>
		public string ContentType
		{
			get
			{
				// Each lazy value is computed once and cached with a Has flag, because null is
				// itself a valid cached result here.
				return (this.mHasContentType == false) ? this.RetrieveContentType() : this.mContentType;
			}
		}

		/// <summary>
		/// Retrieves the content type
		/// </summary>
		/// <remarks>
		/// mimeTypes starts with /^[\t ]*([^\t ;]+)/ which means <spaces>foo/bar<spaces><`\t '>*<`\t '>*;.*
		/// </remarks>
		private string RetrieveContentType()
		{
			// values
			this.mContentType = Regex.Match(
				this.Headers["content-type"] ?? "",
				@"^[\t ]*([^\t ;]+)",
				RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase
				).Groups[1].Value.ToLowerInvariant();

			// values stored
			this.mHasContentType = true;

			// return
			return this.mContentType;
		}

		/// <summary>
		/// Gets the content transfer encoding
		/// </summary>
		public string ContentTransferEncoding
		{
			get
			{
				return (this.mHasContentTransferEncoding == false) ? this.RetrieveContentTransferEncoding() : this.mContentTransferEncoding;
			}
		}

		/// <summary>
		/// Retrieves the content transfer encoding
		/// </summary>
		private string RetrieveContentTransferEncoding()
		{
			if (this.Headers["content-transfer-encoding"] != null)
			{
				// The transfer encoding is lower-cased and trimmed so the switch in SaveAsFile
				// matches "Base64 " as "base64".
				this.mContentTransferEncoding = ((string)this.Headers["content-transfer-encoding"]).ToLowerInvariant().Trim(TRIM_SPACE);
			}

			// values stored
			this.mHasContentTransferEncoding = true;

			// return
			return this.mContentTransferEncoding;
		}

		/// <summary>
		/// Gets the boundary value for parts (or returns null)
		/// </summary>
		protected string Boundary
		{
			get { return (this.mHasBoundary == false) ? this.RetrieveBoundary() : this.mBoundary; }
		}

		/// <summary>
		/// Retrieves the boundary for this message part (if any)
		/// </summary>
		private string RetrieveBoundary()
		{
			// values
			this.mBoundary = InternetPart.ParseHeaderAttribute(this.Headers["content-type"], "boundary");

			// values stored
			this.mHasBoundary = true;

			// return
			return this.mBoundary;
		}

		/// <summary>
		/// Gets whether this message part is an attachment according to the content-disposition header
		/// </summary>
		public bool IsAttachment
		{
			get { return (this.mIsAttachment == null) ? this.RetrieveIsAttachment() : this.mIsAttachment.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is an attachment according to the content-disposition header
		/// </summary>
		private bool RetrieveIsAttachment()
		{
			// value
			this.mIsAttachment = InternetPart.HasHeaderAttribute(this.Headers["content-disposition"], "attachment");

			// return
			return this.mIsAttachment.Value;
		}

		/// <summary>
		/// Gets whether this message part is an inline disposed attachment
		/// </summary>
		public bool IsInline
		{
			get { return (this.mIsInline == null) ? this.RetrieveIsInline() : this.mIsInline.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is an inline disposed attachment
		/// </summary>
		private bool RetrieveIsInline()
		{
			// value
			this.mIsInline = InternetPart.HasHeaderAttribute(this.Headers["content-disposition"], "inline");

			// return
			return this.mIsInline.Value;
		}

		/// <summary>
		/// Gets whether this message part is an application related file
		/// </summary>
		public bool IsApplication
		{
			get { return (this.mIsApplication == null) ? this.RetrieveIsApplication() : this.mIsApplication.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is an application related file
		/// </summary>
		private bool RetrieveIsApplication()
		{
			// value
			this.mIsApplication = this.IsMimeTypeClass("application");

			// return
			return this.mIsApplication.Value;
		}

		/// <summary>
		/// Gets whether this message part is an audio file
		/// </summary>
		public bool IsAudio
		{
			get { return (this.mIsAudio == null) ? this.RetrieveIsAudio() : this.mIsAudio.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is an audio file
		/// </summary>
		private bool RetrieveIsAudio()
		{
			// value
			this.mIsAudio = this.IsMimeTypeClass("audio");

			// return
			return this.mIsAudio.Value;
		}

		/// <summary>
		/// Gets whether this message part is a video file
		/// </summary>
		public bool IsVideo
		{
			get { return (this.mIsVideo == null) ? this.RetrieveIsVideo() : this.mIsVideo.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is a video file
		/// </summary>
		private bool RetrieveIsVideo()
		{
			// value
			this.mIsVideo = this.IsMimeTypeClass("video");

			// return
			return this.mIsVideo.Value;
		}

		/// <summary>
		/// Gets whether this message part is an image file
		/// </summary>
		public bool IsImage
		{
			get { return (this.mIsImage == null) ? this.RetrieveIsImage() : this.mIsImage.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is an image file
		/// </summary>
		private bool RetrieveIsImage()
		{
			// value
			this.mIsImage = this.IsMimeTypeClass("image");

			// return
			return this.mIsImage.Value;
		}

		/// <summary>
		/// Gets whether this message part is a model file
		/// </summary>
		public bool IsModel
		{
			get { return (this.mIsModel == null) ? this.RetrieveIsModel() : this.mIsModel.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is a model file
		/// </summary>
		private bool RetrieveIsModel()
		{
			// value
			this.mIsModel = this.IsMimeTypeClass("model");

			// return
			return this.mIsModel.Value;
		}

		/// <summary>
		/// Gets whether this message part is a multipart file
		/// </summary>
		public bool IsMultipart
		{
			get { return (this.mIsMultipart == null) ? this.RetrieveIsMultipart() : this.mIsMultipart.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is a multipart file
		/// </summary>
		private bool RetrieveIsMultipart()
		{
			// value
			this.mIsMultipart = this.IsMimeTypeClass("multipart");

			// return
			return this.mIsMultipart.Value;
		}

		/// <summary>
		/// Gets whether this message part is a multipart/alternative file
		/// </summary>
		public bool IsMultipartAlternative
		{
			get { return (this.mIsMultipartAlternative == null) ? this.RetrieveIsMultipartAlternative() : this.mIsMultipartAlternative.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is a multipart/alternative file
		/// </summary>
		private bool RetrieveIsMultipartAlternative()
		{
			// value
			this.mIsMultipartAlternative = this.IsMimeType("multipart/alternative");

			// return
			return this.mIsMultipartAlternative.Value;
		}

		/// <summary>
		/// Gets whether this message part is a text file
		/// </summary>
		public bool IsText
		{
			get { return (this.mIsText == null) ? this.RetrieveIsText() : this.mIsText.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is a text file
		/// </summary>
		private bool RetrieveIsText()
		{
			// value
			this.mIsText = this.IsMimeTypeClass("text");

			// return
			return this.mIsText.Value;
		}

		/// <summary>
		/// Gets whether this message part is a plain text file
		/// </summary>
		public bool IsPlainText
		{
			get { return (this.mIsPlainText == null) ? this.RetrieveIsPlainText() : this.mIsPlainText.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is a plain text file
		/// </summary>
		private bool RetrieveIsPlainText()
		{
			// value
			this.mIsPlainText = this.IsMimeType("text/plain");

			// return
			return this.mIsPlainText.Value;
		}
		/// <summary>
		/// Gets whether this message part is an html text file
		/// </summary>
		public bool IsHtmlText
		{
			get { return (this.mIsHtmlText == null) ? this.RetrieveIsHtmlText() : this.mIsHtmlText.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is an html text file
		/// </summary>
		private bool RetrieveIsHtmlText()
		{
			// value
			this.mIsHtmlText = this.IsMimeType("text/html");

			// return
			return this.mIsHtmlText.Value;
		}

		/// <summary>
		/// Gets whether this message part is forwarded in RFC822 format
		/// </summary>
		public bool IsRfc822
		{
			get { return (this.mIsRfc822 == null) ? this.RetrieveIsRfc822() : this.mIsRfc822.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part is forwarded in RFC822 format
		/// </summary>
		private bool RetrieveIsRfc822()
		{
			// value
			this.mIsRfc822 = this.IsMimeType("message/rfc822");

			// return
			return this.mIsRfc822.Value;
		}

		/// <summary>
		/// Gets the filename
		/// </summary>
		public string Filename
		{
			get { return (this.mHasFilename == false) ? this.RetrieveFilename() : this.mFilename; }
		}

		/// <summary>
		/// Retrieves the filename
		/// </summary>
		/// <returns>Filename</returns>
		private string RetrieveFilename()
		{
			// filename
			this.mFilename = InternetPart.ParseHeaderAttribute(this.Headers["content-disposition"], "filename");
			// A filename ending in an extension followed by "@..." loses everything from the last
			// '@', so "report.pdf@abc" becomes "report.pdf"; a name without a dot-extension before
			// the '@' is left as is.
			if (this.mFilename != null && Regex.Match(this.mFilename, @"\.[0-9a-z]+@[^@]*$", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase).Success)
			{
				this.mFilename = this.mFilename.Remove(this.mFilename.LastIndexOf('@'));
			}

			// values stored
			this.mHasFilename = true;

			// return
			return this.mFilename;
		}

		/// <summary>
		/// Gets the content id
		/// </summary>
		/// <returns>Content id</returns>
		public string ContentId
		{
			get { return (this.mHasContentId == false) ? this.RetrieveContentId() : this.mContentId; }
		}

		/// <summary>
		/// Retrieves the content id
		/// </summary>
		/// <returns>Content id</returns>
		private string RetrieveContentId()
		{
			// content id
			if (this.Headers["content-id"] != null)
			{
				this.mContentId = ((string)this.Headers["content-id"]).Trim(TRIM_CONTENT_ID);
				// A Content-Id that is only quotes, brackets or spaces becomes null rather than an
				// empty string.
				if (this.mContentId.Length == 0)
				{
					this.mContentId = null;
				}
			}

			// values stored
			this.mHasContentId = true;

			// return
			return this.mContentId;
		}

		/// <summary>
		/// Gets whether this message part contains form data.
		/// </summary>
		public bool IsFormData
		{
			get { return (this.mIsFormData == null) ? this.RetrieveIsFormData() : this.mIsFormData.Value; }
		}

		/// <summary>
		/// Retrieves whether this message part contains form data.
		/// </summary>
		private bool RetrieveIsFormData()
		{
			// value
			this.mIsFormData = InternetPart.HasHeaderAttribute(this.Headers["content-disposition"], "form-data");

			// return
			return this.mIsFormData.Value;
		}

		/// <summary>
		/// Gets the name of this part
		/// </summary>
		public string Name
		{
			get { return (this.mHasName == false) ? this.RetrieveName() : this.mName; }
		}

		/// <summary>
		/// Retrieves the name of this part
		/// </summary>
		/// <returns>The name of this part</returns>
		private string RetrieveName()
		{
			// name
			this.mName = InternetPart.ParseHeaderAttribute(this.Headers["content-disposition"], "name");

			// values stored
			this.mHasName = true;

			// return
			return this.mName;
		}

		/// <summary>
		/// Gets all parts (all-inclusive) from this message
		/// </summary>
		public InternetMessagePart[] AllParts
		{
			get { return (this.mHasAllParts == false) ? this.RetrieveAllParts() : this.mAllParts; }
		}

		/// <summary>
		/// Retrieves all parts (all-inclusive) from this message
		/// </summary>
		/// <returns>All parts</returns>
		private InternetMessagePart[] RetrieveAllParts()
		{
			// all parts
			List<InternetMessagePart> parts = new List<InternetMessagePart>();

			// fill
			this.FlattenParts(parts);

			// create array from collection of parts
			this.mAllParts = parts.ToArray();

			// values stored
			this.mHasAllParts = true;

			// return
			return this.mAllParts;
		}

		/// <summary>
		/// Flattens the parts
		/// </summary>
		/// <param name="parts"></param>
		protected virtual void FlattenParts(List<InternetMessagePart> parts)
		{
			// add current part
			parts.Add(this);

			// check all parts
			if (this.Parts != null)
			{
				// iterate
				foreach (InternetMessagePart part in this.Parts)
				{
					// recursively get more parts
					part.FlattenParts(parts);
				}
			}
		}

		/// <summary>
		/// Checks the mime type of this message part
		/// </summary>
		/// <param name="mimeType">The to compare mime type</param>
		/// <returns>Whether it is, or not</returns>
		public bool IsMimeType(string mimeType)
		{
			// check
			return this.ContentType.Equals(mimeType, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Checks the class of the message part
		/// </summary>
		/// <param name="mimeTypeClass">The to compare type class</param>
		/// <returns>Whether it is or not</returns>
		public bool IsMimeTypeClass(string mimeTypeClass)
		{
			// check
			return this.ContentType.StartsWith(mimeTypeClass + "/", StringComparison.InvariantCultureIgnoreCase) || this.ContentType.Equals(mimeTypeClass, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Saves the content as a file using the original filename (if specified)
		/// </summary>
		/// <param name="pDirectory">The directory to save the file in</param>
		public void SaveAsOriginalFile(string pDirectory)
		{
			// save as file
			if (this.Filename != null)
			{
				// resolve the target and keep it within the directory
				string target = Path.Combine(pDirectory, this.Filename);
				// The directory is normalised to a full path with one trailing separator so the
				// prefix test below cannot match a sibling folder, e.g. "C:\out" must not accept
				// "C:\outside\x".
				string directory = Path.GetFullPath(pDirectory.Length == 0 ? "." : pDirectory);
				if (directory.EndsWith(Path.DirectorySeparatorChar.ToString()) == false && directory.EndsWith(Path.AltDirectorySeparatorChar.ToString()) == false)
				{
					directory += Path.DirectorySeparatorChar;
				}
				// Ordinal comparison is used, so a target that differs only in letter case from
				// the directory prefix is rejected.
				if (Path.GetFullPath(target).StartsWith(directory, StringComparison.Ordinal) == false)
				{
					throw new Exception("Attachment filename does not resolve to a file in the directory.");
				}

				this.SaveAsFile(target);
			}
			else
			{
				// no filename specified
				throw new Exception("Cannot find attachment filename.");
			}
		}

		/// <summary>
		/// Saves the content as a file
		/// </summary>
		/// <param name="pFilename">The filename of the file</param>
		public void SaveAsFile(string pFilename)
		{
			// open file
			using (FileStream target = new FileStream(pFilename, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				this.SaveAsFile(target);
			}
		}

		/// <summary>
		/// Saves the content as a file
		/// </summary>
		/// <param name="pTarget">The target stream</param>
		public void SaveAsFile(Stream pTarget)
		{
			// A missing header gives null, which falls through to the default branch and is
			// written as 7bit or 8bit text.
			switch (this.ContentTransferEncoding)
			{
				case "base64":
					{
						// decode base64
						pTarget.WriteBytes(Convert.FromBase64String(Encoding.ASCII.GetString(this.ToByteArray())));
						break;
					}
				case "quoted-printable":
					{
						// decode qp
						this.SaveAsQuotedPrintables(pTarget);
						break;
					}
				case "binary":
					{
						// raw
						this.SaveAsRaw(pTarget);
						break;
					}
				default:
					{
						// form data is kept as sent; mail text 7bit or 8bit is dot-stuffed
						if (this.IsFormData)
						{
							this.Section.Position = this.HeaderLength;
							this.Section.CopyTo(pTarget);
						}
						else
							this.SaveAsText(pTarget);
						break;
					}
			}
		}

		/// <summary>
		/// Saves the specified message part as text
		/// </summary>
		/// <param name="pTarget">The target</param>
		private void SaveAsText(Stream pTarget)
		{
			// set start
			this.Section.Position = this.HeaderLength;

			// read everything, but ignore the message Terminator (0x0d 0x0a 0x2e <END-OF-LINE>)
			using (Lorvara.IO.InterBuffer buffer = new Lorvara.IO.InterBuffer(this.Section))
			{
				// ignore messageterminator, if found also remove the two \r\n that precede it
				bool atHit;
				// The buffer is scanned for CR LF '.', a dot at the start of a line; each hit
				// writes the text before it plus CRLF and drops the dot, so a stuffed ".." line
				// comes out as ".".
				while (buffer.Find(false, out atHit, CRLFDOT))
				{
					if (atHit)
					{
						// write
						pTarget.WriteBytes(buffer.PeekBytes(false));
						pTarget.WriteBytes(CRLF);

						// skip
						buffer.Forward(CRLFDOT.Length, false);

						// remove
						buffer.Remove(true);
					}
					else if (buffer.BufferPosition > 4096)
					{
						// rewind a little
						buffer.Rewind(CRLFDOT.Length);

						// write
						pTarget.WriteBytes(buffer.PeekBytes(false));

						// remove
						buffer.Remove(true);
					}
				}

				// write remaining bytes
				buffer.CopyTo(pTarget);
			}
		}

		/// <summary>
		/// Saves the specified message part as a set of quoted printable encoded lines
		/// </summary>
		/// <param name="pTarget">The stream to write the bytes to</param>
		private void SaveAsQuotedPrintables(Stream pTarget)
		{
			// set start
			this.Section.Position = this.HeaderLength;

			// read everything, but ignore the message Terminator (0x0d 0x0a 0x2e <END-OF-LINE>)
			using (Lorvara.IO.InterBuffer buffer = new Lorvara.IO.InterBuffer(this.Section))
			{
				// locals
				string line;

				// read lines
				while (buffer.Goto(CRLF))
				{
					// read line
					line = buffer.GetString(false);
					// A leading dot is removed from each line before decoding, undoing
					// dot-stuffing.
					if (line.StartsWith("."))
					{
						// remove the .
						line = line.Substring(1);
					}

					// check whether there is a quotedprintable continued in the next line
					if (line.EndsWith("="))
					{
						// decode and write the line minus the linecontinuation
						pTarget.WriteBytes(QuotedPrintables.Decode(line.Remove(line.Length - 1), this.Encoding));
					}
					else
					{
						// decode and write the line the normal way
						pTarget.WriteBytes(QuotedPrintables.Decode(line, this.Encoding));
						// A line ending in "=" is a soft break and joins the next line with no
						// CRLF; any other line gets its CRLF back.
						pTarget.WriteBytes(CRLF);
					}

					// remove the line
					buffer.Forward(CRLF.Length, false);
					buffer.Remove(true);
				}

				// final piece left (without the ending CRLF)
				buffer.BufferEnd();
				line = buffer.GetString(false);
				// The last piece has no CRLF of its own, so none is added after it.
				if (string.IsNullOrEmpty(line) == false)
				{
					// there should not be a . ?
					if (line.StartsWith("."))
					{
						// remove the .
						line = line.Substring(1);
					}

					// check whether there is a quotedprintable continued in the next line
					if (line.EndsWith("="))
					{
						// decode and write the line minus the linecontinuation
						pTarget.WriteBytes(QuotedPrintables.Decode(line.Remove(line.Length - 1), this.Encoding));
					}
					else
					{
						// decode and write the line the normal way
						pTarget.WriteBytes(QuotedPrintables.Decode(line, this.Encoding));
					}
				}
			}
		}

		/// <summary>
		/// Gets the content as a byte-array
		/// </summary>
		/// <returns>The content as a byte-array</returns>
		public byte[] GetContentBytes()
		{
			// with memory
			using (MemoryStream target = new MemoryStream())
			{
				// save it
				this.SaveAsFile(target);

				// byte array
				return target.ToArray();
			}
		}

		/// <summary>
		/// Gets the content as a string
		/// </summary>
		/// <returns>The content as a string in the part's encoding</returns>
		public string GetContentString()
		{
			// convert using the part's encoding
			return this.Encoding.GetString(this.GetContentBytes());
		}

		/// <summary>
		/// Saves this message and all parts as a message without the contained attachments as parts.
		/// </summary>
		/// <param name="pTarget">The target stream</param>
		protected void SaveAsMessageWithoutAttachments(Stream pTarget)
		{
			// check existence of things
			if (this.Parts == null)
			{
				// copy everything
				this.Section.Position = 0;
				// A part with no children is copied whole, headers included.
				this.Section.CopyTo(pTarget, this.Section.Length);

				// return
				return;
			}

			// loop through parts
			bool hasSentHeaders = false;
			// The headers and boundaries are written only once a non-attachment child is found, so
			// a part whose children are all attachments writes nothing at all.
			for (int index = 0; index < this.Parts.Length; index++)
			{
				// skip attachments
				if (this.Parts[index].IsRealAttachment() == false)
				{
					// send headers
					if (hasSentHeaders == false)
					{
						// set target and source
						this.Section.Position = 0;
						this.Section.CopyTo(pTarget, (long)this.HeaderLength);

						// header sent
						hasSentHeaders = true;
					}

					// send as a multipart boundary start; the CRLF before it belongs to the boundary
					pTarget.WriteASCII("\r\n--" + this.Boundary + "\r\n");

					// return part
					this.Parts[index].SaveAsMessageWithoutAttachments(pTarget);
				}
			}

			// send as a multipart terminator
			if (hasSentHeaders == true)
			{
				// The closing delimiter is written only when an opening one was, keeping the
				// output balanced.
				pTarget.WriteASCII("\r\n--" + this.Boundary + "--\r\n\r\n");
			}
		}

		/// <summary>
		/// Searches the deepest multipart/alternative message part
		/// </summary>
		/// <param name="part"></param>
		/// <param name="msg"></param>
		/// <returns>Whether it was found</returns>
		protected bool SearchMultipartAlternative(InternetMessagePart part, out InternetMessagePart msg)
		{
			// search down
			if (part.Parts != null && part.Parts.Length > 0)
			{
				// loop
				for (int index = 0; index < part.Parts.Length; index++)
				{
					// check
					if (this.SearchMultipartAlternative(part.Parts[index], out msg) == true)
					{
						// return
						return true;
					}
				}
			}

			// check self
			if (part.IsMultipartAlternative)
			{
				// Children are searched before the part itself, so the deepest
				// multipart/alternative wins over an enclosing one.
				msg = part;
				return true;
			}

			// not found
			msg = null;
			return false;
		}

		/// <summary>
		/// Flattens the parts as how they should be seen in the message body (e.g. multipart/alternative usually separate; includes inline images)
		/// </summary>
		/// <returns>Parts</returns>
		public InternetMessagePart[] FlattenMessageBody()
		{
			// all parts
			List<InternetMessagePart> parts = new List<InternetMessagePart>();

			// fill
			InternetMessagePart alternative;
			// When a multipart/alternative exists, only its last child is shown, and images from
			// the whole tree are then appended; an alternative with no children falls back to the
			// normal walk.
			if (this.SearchMultipartAlternative(this, out alternative) && alternative.Parts != null && alternative.Parts.Length > 0)
			{
				// just show the last of these (to follow spec v1.0)
				this.FlattenMessageBody(alternative.Parts[alternative.Parts.Length - 1], parts);

				// and show all content-images
				this.FlattenContentImages(this, parts);
			}
			else
			{
				// use normal order
				this.FlattenMessageBody(this, parts);
			}

			// convert to array and return this
			return parts.ToArray();
		}

		/// <summary>
		/// Flattens the message body
		/// </summary>
		protected virtual void FlattenMessageBody(InternetMessagePart part, List<InternetMessagePart> parts)
		{
			// Only leaves are added; a container contributes just its children.
			if (part.Parts == null)
			{
				if (part.IsRealAttachment() == false)
				{
					parts.Add(part);
				}
			}
			else
			{
				// go on deeper; recursively
				for (int index = 0; index < part.Parts.Length; index++)
				{
					// recursively
					this.FlattenMessageBody(part.Parts[index], parts);
				}
			}
		}

		/// <summary>
		/// Flattens the content images
		/// </summary>
		protected virtual void FlattenContentImages(InternetMessagePart part, List<InternetMessagePart> parts)
		{
			if (part.Parts == null)
			{
				// Contains keeps an image that was already added through the alternative branch
				// from appearing twice.
				if (parts.Contains(part) == false && part.IsRealAttachment() == false && part.IsImage == true)
				{
					parts.Add(part);
				}
			}
			else
			{
				// go on deeper; recursively
				for (int index = 0; index < part.Parts.Length; index++)
				{
					// recursively
					this.FlattenContentImages(part.Parts[index], parts);
				}
			}
		}

		/// <summary>
		/// Flattens the *real* attachments (no inline)
		/// </summary>
		public InternetMessagePart[] FlattenAttachments()
		{
			return this.FlattenAttachments(false);
		}

		/// <summary>
		/// Determines whether to *also* include inlines
		/// </summary>
		public InternetMessagePart[] FlattenAttachments(bool pIncludeInline)
		{
			// list of parts found
			List<InternetMessagePart> parts = new List<InternetMessagePart>();

			// find these
			this.FlattenAttachments(this, pIncludeInline, parts);

			// return
			return parts.ToArray();
		}

		/// <summary>
		/// Flattens message
		/// </summary>
		protected virtual void FlattenAttachments(InternetMessagePart part, bool includeInline, List<InternetMessagePart> parts)
		{
			// Inline parts are added only when requested and only if they are not already real
			// attachments, so no leaf is listed twice.
			if (part.Parts == null)
			{
				// check
				if (part.IsRealAttachment() == true)
				{
					parts.Add(part);
				}
				else if (includeInline == true && part.IsInline == true)
				{
					parts.Add(part);
				}

				// return
				return;
			}

			// loop
			for (int index = 0; index < part.Parts.Length; index++)
			{
				// recursively
				this.FlattenAttachments(part.Parts[index], includeInline, parts);
			}
		}

		/// <summary>
		/// Determines whether this part is a real attachment
		/// </summary>
		/// <returns>Real attachment</returns>
		protected virtual bool IsRealAttachment()
		{
			// is attachment
			if (this.IsAttachment == true)
			{
				// The checks run in order and the first match wins, so a Content-Disposition of
				// attachment overrides every content-type test below.
				return true;
			}
			else if (this.IsApplication == true)
			{
				return true;
			}
			else if (this.IsAudio == true)
			{
				return true;
			}
			else if (this.IsModel == true)
			{
				return true;
			}
			else if (this.IsVideo == true)
			{
				return true;
			}
			else if (this.IsInline == false && this.IsText == true && string.IsNullOrEmpty(this.Filename) == false)
			{
				return true;
			}
			else if (this.IsInline == false && this.IsImage == true)
			{
				return true;
			}

			// not a real attachment
			return false;
		}

		/// <summary>
		/// Parses this message part
		/// </summary>
		private void Parse()
		{
			// set position zero
			this.Section.Position = 0;

			// parse headers
			InternetPart.ParseHeaders(this.Headers, new StringBuilder(this.Section.ReadASCII(this.HeaderLength)));

			// parse multipart message; but only one-level
			if (!String.IsNullOrEmpty(this.ContentType) && !String.IsNullOrEmpty(this.Boundary))
			{
				// wrap in a search stream
				Lorvara.IO.SearchStream searcher = new Lorvara.IO.SearchStream(this.Section);

				// value
				byte[] bindery = Encoding.ASCII.GetBytes("--" + this.Boundary);

				// create list for parts
				List<InternetMessagePart> parts = new List<InternetMessagePart>();

				// loop in section
				int? mark = null;
				// The search restarts from the current section position after each Reset, so each
				// Find locates the next boundary relative to mark; positions returned by searcher
				// are offsets from mark, not from the start of the section.
				while (searcher.Find(bindery))
				{
					// skip <CR><LF> previous
					if (mark != null)
					{
						// substract preceding <CR><LF> (previous boundary)
						int partLength = searcher.Position;
						// A part normally ends with the CRLF that precedes the next boundary line;
						// those two bytes are dropped only when they really are CR LF, so a part
						// of fewer than two bytes, or one without a trailing CRLF, keeps its full
						// length.
						if (partLength >= 2)
						{
							// back
							partLength -= 2;

							// forward
							this.Section.Position = (mark.Value + partLength);

							// peek
							if (Extension.Equals(this.Section.ReadBytes(CRLF.Length), CRLF) == false)
							{
								// fix
								partLength += 2;
							}
						}

						// add part
						this.AddPart(parts, mark.Value, partLength);
					}
					else
					{
						// after first header the first boundary
						mark = this.HeaderLength;
					}

					// go after the bindery
					mark += searcher.Position + bindery.Length;
					// Checking for two more bytes stops the loop when a boundary sits at the very
					// end of the section, since the CRLF or "--" peek that follows would read past
					// it.
					this.Section.Position = mark.Value;
					if (this.Section.Position + 2 > this.Section.Length)
					{
						// out of section
						break;
					}

					// peek two bytes
					byte[] endOfBoundaryText = this.Section.ReadBytes(CRLF.Length);
					// A boundary followed by CRLF opens another part whose headers start after the
					// CRLF; one followed by "--" is the closing delimiter, and anything else
					// leaves mark right after the boundary text.
					if (Extension.Equals(endOfBoundaryText, CRLF))
					{
						// skip <CR><LF>
						mark += CRLF.Length;
					}
					else if (Extension.Equals(endOfBoundaryText, DOUBLEDASH))
					{
						// found terminator, no headers, we are done
						break;
					}

					// reset the searcher on the original section
					searcher.Reset();
				}

				// set parts (if any)
				if (parts.Count > 0)
				{
					// Parts stays null rather than empty when no boundary produced a part, and
					// every walker in this class tests for null to tell a leaf from a container.
					this.Parts = parts.ToArray();
				}
			}
		}

		/// <summary>
		/// Adds a part
		/// </summary>
		/// <param name="parts"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		private void AddPart(List<InternetMessagePart> parts, long offset, long length)
		{
			// parse the part
			InternetMessagePart part = new InternetMessagePart(new Lorvara.IO.ReadOnlySectionStream(this.Section, offset, length), this.mDeepInspection);

			// rfc822 detected; deep inspection enabled
			if (this.mDeepInspection == true && part.IsRfc822 == true)
			{
				// find header length of nested rfc822
				int innerOffset = part.HeaderLength;

				// destroy wrap
				part.Dispose();

				// recreate section on the *real* content; not the header (which is processed as HTTP-headers)
				part = new InternetMessagePart(new Lorvara.IO.ReadOnlySectionStream(this.Section, offset + innerOffset, length - innerOffset), this.mDeepInspection);
			}

			// add part
			parts.Add(part);
		}

		/// <summary>
		/// Returns the current mime-type or the underlying toString()
		/// </summary>
		/// <returns>The content type</returns>
		public override string ToString()
		{
			// ContentType is never null once read, so for a part without a Content-Type header
			// this returns an empty string.
			return this.ContentType ?? base.ToString();
		}
	}
}
