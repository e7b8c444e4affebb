/*
 * Represents an e-mail message read from a file or stream. The InternetMessagePart base parses it
 * over a ReadOnlySectionStream that runs from offset 0 to the stream's length. The common header
 * fields are read from Headers on first access and cached, and a missing header comes back as an
 * empty string. The message disposes the stream it was given when it is disposed itself.
 */
using Lorvara.IO;
using System.Linq;

namespace Lorvara.Net.Mail {
    public class MailMessage : InternetMessagePart {
        private System.IO.Stream mStrm;
        private bool mHasDate;
        private string mDate;
        private bool mHasFrom;
        private string mFrom;
        private bool mHasTo;
        private string mTo;
        private bool mHasCC;
        private string mCC;
        private bool mHasBCC;
        private string mBCC;
        private bool mHasSubject;
        private string mSubject;

        public MailMessage(string filename, bool deep = false) : this(new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read), deep) {
        }
        /// <summary>
        /// strm.Length is read before the base runs, so the stream must support seeking. The file
        /// constructor opens its file read-only with read sharing.
        /// </summary>
        public MailMessage(System.IO.Stream strm, bool deep = false) : base(new ReadOnlySectionStream(strm, 0, strm.Length), deep) {
            mStrm = strm;
        }

        protected override void Dispose(bool disposing) {
            // This also disposes a stream the caller passed to the stream constructor.
            if (mStrm != null) {
                mStrm.Dispose();
                mStrm = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A flag, not a null check, marks the cached value, so each header is looked up at most
        /// once even when it is missing.
        /// </summary>
        public string Date { get { return mHasDate ? mDate : RetrieveDate(); } }

        private string RetrieveDate() {
            mDate = Headers["date"] ?? "";

            mHasDate = true;
            return mDate;
        }

        public string From { get { return mHasFrom ? mFrom : RetrieveFrom(); } }

        private string RetrieveFrom() {
            mFrom = Headers["from"] ?? "";

            mHasFrom = true;
            return mFrom;
        }

        public string To { get { return mHasTo ? mTo : RetrieveTo(); } }

        private string RetrieveTo() {
            mTo = Headers["to"] ?? "";

            mHasTo = true;
            return mTo;
        }

        public string CC { get { return mHasCC ? mCC : RetrieveCC(); } }

        private string RetrieveCC() {
            mCC = Headers["cc"] ?? "";

            mHasCC = true;
            return mCC;
        }

        public string BCC { get { return mHasBCC ? mBCC : RetrieveBCC(); } }

        private string RetrieveBCC() {
            mBCC = Headers["bcc"] ?? "";

            mHasBCC = true;
            return mBCC;
        }

        public string Subject { get { return mHasSubject ? mSubject : RetrieveSubject(); } }
        private string RetrieveSubject() {
            mSubject = Headers["subject"] ?? "";

            mHasSubject = true;
            return mSubject;
        }

        public void SaveAsMessageWithoutAttachments(string pFilename) {
            // FileMode.Create creates the target file or truncates an existing one before the base
            // writes to it.
            using (var strm = new System.IO.FileStream(pFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read)) {
                SaveAsMessageWithoutAttachments(strm);
            }
        }
        public void SaveAsMessageWithoutAttachments(System.IO.Stream pStream) {
            base.SaveAsMessageWithoutAttachments(pStream);
        }
    }

}
