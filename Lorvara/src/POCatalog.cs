/*
 * Loads a file of PO-style msgid/msgstr entries into a case-sensitive name-value map from msgid to
 * msgstr. Lookups fall back to the msgid when no translation is stored.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace Lorvara
{
    public class POCatalog : NameValueCollection
    {
        #region Constructor
        private POCatalog() : base(StringComparer.Ordinal)
        {
        }
        #endregion

        #region Public Static Methods
        public static POCatalog FromFile(String filename)
        {
            // A missing file is logged and yields an empty catalog rather than an exception, so
            // every GetString call then returns its key.
            if (!File.Exists(filename))
            {
                SysLog.Log(Severity.Error, "{0}:{1}", "Output", $"The {Path.GetFileName(filename)} file does not exist");
                return new POCatalog();
            }

            // An entry is a msgid, a msgstr and a blank line or the end of the file. Singleline
            // lets both parts span continuation lines.
            var matches = Regex.Matches(File.ReadAllText(filename, Encoding.UTF8), "^msgid(?<msgid>.*?)\r?\nmsgstr(?<msgstr>.*?)(\r?\n\r?\n|\r?\n?\\z)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
            String key, val;
            var retVal = new POCatalog();

            foreach (Match m in matches)
            {
                key = m.Groups["msgid"].Value;
                // Each quoted line of a possibly multi-line msgid is cut down to the text between
                // its quotes, and the pieces are joined, so "" followed by "Hello" gives Hello.
                key = String.Join("", Regex.Matches(key, "^[\r\n\t ]*\"(?<value>.*?)\"[\r\n\t ]*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline).Cast<Match>().Select(x => x.Groups["value"].Value));
                // Only the \" and \n escapes become characters again; any other escape stays as
                // written.
                key = key.Replace("\\\"", "\"").Replace("\\n", "\n");

                val = m.Groups["msgstr"].Value;
                val = String.Join("", Regex.Matches(val, "^[\r\n\t ]*\"(?<value>.*?)\"[\r\n\t ]*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline).Cast<Match>().Select(x => x.Groups["value"].Value));
                val = val.Replace("\\\"", "\"").Replace("\\n", "\n");

                // A repeated msgid overwrites the earlier value, because the indexer's setter
                // replaces rather than appends.
                retVal[key] = val;
            }

            return retVal;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// A missing, empty or whitespace-only translation returns the key itself.
        /// </summary>
        public String GetString(String key)
            => String.IsNullOrWhiteSpace(this[key]) ? key : this[key];
        #endregion
    }
}
