/*
 * Parses a command line into positional values and named switches, which are looked up without
 * regard to case. The static constructor reads the process command line once, Parse splits it into
 * tokens while honoring quotes, and the constructor sorts the tokens into switches and values. A
 * switch is written as "-name:value", "-name value" or a bare "-name" flag, and "/" or "--" also
 * work as the prefix. Alternatives lets several names refer to the one that was given, and Exists,
 * the indexer and Params resolve such names before the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace Lorvara {
    public class TalvetorArgs {
        /// <summary>
        /// After a slash, a second dash is not taken as part of the prefix, so "/-x:1" gives the
        /// name "-x" while "--x:1" gives "x".
        /// </summary>
        private const string REGEX_ARG = @"^[/-](?:(?<!/)-)?";
        private const string REGEX_ARGSTR = @"^[/-](?:(?<!/)-)?([^:\r\n\t ]+)";
        /// <summary>
        /// Parse tracks which quote opened a run by that quote's position in this string.
        /// </summary>
        private const string QUOTCHARS = @"""'";

        private static TalvetorArgs mCurrent;

        [DllImport("Kernel32.dll", EntryPoint = "GetCommandLineW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe char* GetCommandLine();

        static unsafe TalvetorArgs() {
            mCurrent = new TalvetorArgs(new string(GetCommandLine()));

        }

        public static TalvetorArgs Param {
            get { return mCurrent; }
        }

        public static bool ArgExists(string arg) {
            return mCurrent.Exists(arg);
        }

        public static void ArgAlternatives(params string[] alternatives) {
            mCurrent.Alternatives(alternatives);
        }

        public string[] Values { get; private set; }

        /// <summary>
        /// The first token is dropped; in the process command line it is the program path.
        /// </summary>
        public TalvetorArgs(string args) : this(Parse(args).Skip(1).ToArray()) {
        }

        /// <summary>
        /// Maps each alternative name to the name that was actually given.
        /// </summary>
        private NameValueCollection mAlternatives = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
        private NameValueCollection mArguments = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);

        public TalvetorArgs(string[] args) {
            List<string> vals = new List<string>();

            if (args == null) {
                Values = new string[] { };
                return;
            }

            Match match;

            // Example: {"-a:1", "-b", "-c", "x", "y"} gives a=1, then b as a flag with no value
            // because the next token starts with a dash, then c=x, and y is positional. Values is
            // {"1", "x", "y"}.
            for (int i = 0; i < args.Length; i++) {
                match = Regex.Match(args[i], @"^[/-](?:(?<!/)-)?([^:\r\n\t ]+):(.+)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

                if (match.Success) {
                    vals.Add(match.Groups[2].Value);
                    mArguments.Add(match.Groups[1].Value, match.Groups[2].Value);
                }
                else {
                    match = Regex.Match(args[i], @"^[/-](?:(?<!/)-)?([^:\r\n\t ]+):?$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (match.Success) {
                        // A following token that starts with "/" or "-" is never taken as the
                        // value, so a value such as "-5" must be written after a colon.
                        if (i+1 < args.Length && !Regex.IsMatch(args[i + 1], REGEX_ARG, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)) {
                            ++i;
                            vals.Add(args[i]);
                            mArguments.Add(match.Groups[1].Value, args[i]);
                        } else {
                            mArguments.Add(match.Groups[1].Value, null);
                        }
                    }
                    else {
                        vals.Add(args[i]);
                    }
                }
            }

            Values = vals.ToArray();
        }

        /// <summary>
        /// The first name found among the given switches becomes the target, and every other name
        /// maps to it. For Alternatives("b", "backup") with "-backup" given, "b" maps to "backup".
        /// If none of the names was given, nothing is mapped.
        /// </summary>
        public void Alternatives(params string[] alternatives) {
            for (int i = 0; i < alternatives.Length; i++) {
                if (ArgumentsKeyExist(alternatives[i])) {
                    for (int j = 0; j < alternatives.Length; j++) {
                        if (i != j) {
                            mAlternatives[alternatives[j]] = alternatives[i];
                        }
                    }
                    return;
                }
            }
        }

        public bool Exists(string arg) {
            if (AlternativesKeyExist(arg)) {
                arg = mAlternatives[arg];
            }
            return ArgumentsKeyExist(arg);
        }

        public string this[string arg] {
            get {
                if (AlternativesKeyExist(arg)) {
                    arg = mAlternatives[arg];
                }
                return mArguments[arg];
            }
        }

        public string[] Params(string arg) {
            if (AlternativesKeyExist(arg)) {
                arg = mAlternatives[arg];
            }
            return mArguments.GetValues(arg);
        }

        private bool ArgumentsKeyExist(string key) {
            return KeyExist(mArguments, key);
        }
        private bool AlternativesKeyExist(string key) {
            return KeyExist(mAlternatives, key);
        }

        /// <summary>
        /// Scans the keys instead of reading a value, because a flag is stored with a null value
        /// and would look the same as an absent key.
        /// </summary>
        private static bool KeyExist(NameValueCollection nv, string key) {
            foreach (string s in nv.Keys) {
                if (StringComparer.InvariantCultureIgnoreCase.Equals(key, s)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits on spaces only, drops the quote marks of a quoted run and keeps the spaces inside
        /// it. For example, x "a b"c gives "x", "a b" and "c", because the closing quote ends the
        /// token.
        /// </summary>
        public static string[] Parse(string arguments) {
            if (arguments == null) {
                return null;
            }

            int start = 0;
            // -1 outside quotes; otherwise, the index in QUOTCHARS of the opening quote.
            int escape = -1;
            // Text before an opening quote stays part of the token, as in -backup:"C:\a b\x.json".
            string prefix = "";

            List<string> parts = new List<string>();

            for (int i = 0; i < arguments.Length; ++i) {
                if (arguments[i] == ' ') {
                    if (escape <= -1) {
                        if (i - start > 0) {
                            parts.Add(arguments.Substring(start, i - start));
                        }
                        start = i + 1;
                    }
                }
                else {
                    int idx = QUOTCHARS.IndexOf(arguments[i]);
                    if (idx > -1) {
                        if (escape == idx) {
                            parts.Add(prefix + arguments.Substring(start, i - start));
                            prefix = "";
                            escape = -1;
                        } else if (escape > -1) {
                            // Inside a run, the other quote character is kept as literal text.
                            continue;
                        } else {
                            prefix = arguments.Substring(start, i - start);
                            escape = idx;
                        }
                        start = i + 1;
                    }
                }
            }
            // Text after the last separator is added; with an unclosed quote this is the text
            // before the opening quote and everything after it.
            if (start < arguments.Length) {
                parts.Add(prefix + arguments.Remove(0, start));
            }
            return parts.ToArray();
        }
    }
}
