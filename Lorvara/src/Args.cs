using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Collections.Generic;
using System;
namespace Lorvara {
    /// <summary>
    /// Provides access to the commandline parameters. 
    /// </summary>
    public class Args {
        /// <summary>
        /// Regex voor een argument.
        /// </summary>
        private const string REGEX_ARG = @"^[/-](?:(?<!/)-)?";
        /// <summary>
        /// Regex voor een argument + value.
        /// </summary>
        private const string REGEX_ARGSTR = @"^[/-](?:(?<!/)-)?([^:\r\n\t ]+)";
        /// <summary>
        /// Slaat de filename van de executable op.
        /// </summary>
        private static string mFilename;
        /// <summary>
        /// Slaat de huidige argumenten op van de console.
        /// </summary>
        private static Args mCurrent;
        /// <summary>
        /// Default constructor, initialiseert de standaard waardens, gaat er vanuit dat args[0] de executable is.
        /// </summary>
        static Args() {
            // Element 0 is the executable, so only the remaining elements are parsed as options.
            string[] a = Environment.GetCommandLineArgs();
            mFilename = a[0];
            mCurrent = new Args(a.Skip(1).ToArray());
        }
        /// <summary>
        /// Zorgt voor toegang tot de filename (uitgaande van args[0]).
        /// </summary>
        public static string Filename {
            get {
                return mFilename;
            }
        }
        /// <summary>
        /// Zorgt voor toegang tot de parameters zonder filename.
        /// </summary>
        public static Args Param {
            get {
                return mCurrent;
            }
        }
        /// <summary>
        /// Returned de parameters voor een specifieke parameter.
        /// </summary>
        /// <param name="arg">Key waar de parameters van returned moeten worden.</param>
        /// <returns>Parameters passend bij de key</returns>
        public static string[] ArgParams(string arg) {
            return mCurrent.Params(arg);
        }
        /// <summary>
        /// Controleert of de parameter bestaat.
        /// </summary>
        /// <param name="arg">Parameter die gevalideerd moet worden.</param>
        /// <returns>Resultaat of deze is gevonden.</returns>
        public static bool ArgExists(string arg) {
            return mCurrent.Exists(arg);
        }
        /// <summary>
        /// Voeg alternativen toe voor parameters.
        /// </summary>
        /// <param name="alternatives">De alternatieven die worden toegevoegd.</param>
        public static void ArgAlternatives(params string[] alternatives) {
            mCurrent.Alternatives(alternatives);
        }
        /// <summary>
        /// Returned alle argumenten zonder key.
        /// </summary>
        public static string[] ArgValues {
            get {
                return mCurrent.Values;
            }
        }
        /// <summary>
        /// Geeft alle opgegeven waardes zonder key.
        /// </summary>
        public string[] Values {
            get; private set;
        }
        /// <summary>
        /// Constructor met arguments in een string.
        /// </summary>
        /// <param name="args">String met arguments.</param>
        public Args(string args) : this(Parse(args)) {
        }
        /// <summary>
        /// Arguments met keys die alternativen bevatten.
        /// </summary>
        private NameValueCollection mAlternatives = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Arguments met keys.
        /// </summary>
        private NameValueCollection mArguments = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Constructor met arguments.
        /// </summary>
        /// <param name="args">Formaat: -init, -upgrade 2.0.x, -restart, -port 1234, -test true, 65432</param>
        public Args(string[] args) {
            List<string> values = new List<string>();
            if (args == null) {
                this.Values = new string[0];
                return;
            }
            Match m;
            // Loop door alle constructor parameters heen.
            for (int i = 0; i < args.Length; i++) {
                // Is het een combinatie van VALUE en KEY?
                m = Regex.Match(args[i], REGEX_ARGSTR + @":(.+)$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                if (m.Success) {
                    // Het resultaat is een Values.
                    values.Add(m.Groups[2].Value);
                    // Keys repeat freely in a NameValueCollection, so "-x:a -x:b" gives
                    // Params("x") the array {a, b} while the indexer joins them as "a,b".
                    mArguments.Add(m.Groups[1].Value, m.Groups[2].Value);
                    continue;
                }
                // Is het een KEY?
                m = Regex.Match(args[i], REGEX_ARGSTR + @":?$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                if (m.Success) {
                    // A following token is taken as this key's value only when it does not start
                    // with '/' or '-', so "-port 1234" pairs up but "-init -restart" leaves init
                    // with a null value.
                    if (i + 1 < args.Length && !Regex.IsMatch(args[i + 1], REGEX_ARG, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)) {
                        // De volgende value is onderdeel van de KEY.
                        i++;
                        values.Add(args[i]);
                        mArguments.Add(m.Groups[1].Value, args[i]);
                    } else {
                        // A flag without a value is still stored so that Exists finds it, while
                        // its value reads as null.
                        mArguments.Add(m.Groups[1].Value, null);
                    }
                } else {
                    // Het resultaat is een Values.
                    values.Add(args[i]);
                }
            }
            this.Values = values.ToArray();
        }
        /// <summary>
        /// Voegt alternativen toe voor de reeds opgegeven waardes.
        /// </summary>
        /// <param name="alternatives">Alternativen waarvan er maar 1 opgegeven hoeft te zijn.</param>
        public void Alternatives(params string[] alternatives) {
            // Only the first alternative present counts; later ones that were also given keep
            // their own entries.
            for (int i = 0; i < alternatives.Length; i++) {
                if (ArgumentsKeyExist(alternatives[i])) {
                    for (int j = 0; j < alternatives.Length; j++) {
                        if (i != j) {
                            // Every other name maps to the one given on the command line, so
                            // lookups by any alternative resolve to it; if none was given, nothing
                            // is mapped.
                            mAlternatives[alternatives[j]] = alternatives[i];
                        }
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Controleert of dit argument opgegeven is. Houdt ook rekening met mogelijke alternativen.
        /// </summary>
        /// <param name="arg">Key die gecontroleerd moet worden.</param>
        /// <returns>Resultaat van bestaan.</returns>
        public bool Exists(string arg) {
            // An alternative name is redirected to the key actually supplied before the lookup.
            if (AlternativesKeyExist(arg)) {
                arg = mAlternatives[arg];
            }
            return ArgumentsKeyExist(arg);
        }
        /// <summary>
        /// Geeft toegang tot de parameters.
        /// </summary>
        /// <param name="arg">Key die opgevraagd moet worden.</param>
        /// <returns>Value met key.</returns>
        public string this[string arg] {
            get {
                if (AlternativesKeyExist(arg)) {
                    arg = mAlternatives[arg];
                }
                return mArguments[arg];
            }
        }
        /// <summary>
        /// Geeft toegang tot alle parameters met deze key.
        /// </summary>
        /// <param name="arg">Key om parameters bij op te halen.</param>
        /// <returns>Parameters bij de key.</returns>
        public string[] Params(string arg) {
            if (AlternativesKeyExist(arg)) {
                arg = mAlternatives[arg];
            }
            // Returns null when the key was never given, and an array holding null for a flag
            // without a value.
            return mArguments.GetValues(arg);
        }
        /// <summary>
        /// Controleert of de arguments key bestaat (ongeacht hoofdletters).
        /// </summary>
        /// <param name="key">Key die gezocht moet worden.</param>
        /// <returns>Bestaan van de key.</returns>
        private bool ArgumentsKeyExist(string key) {
            return KeyExist(mArguments, key);
        }
        /// <summary>
        /// Controleert of de alternativen key bestaat (ongeacht hoofdletters).
        /// </summary>
        /// <param name="key">Key die gezocht moet worden.</param>
        /// <returns>Bestaan van de key.</returns>
        private bool AlternativesKeyExist(string key) {
            return KeyExist(mAlternatives, key);
        }
        /// <summary>
        /// Controleert of de key bestaat in een nameValueCollection (ongeacht hoofdletters).
        /// </summary>
        /// <param name="nv">Collectie waarin de key gezocht moet worden.</param>
        /// <param name="key">Key die gezocht moet worden.</param>
        /// <returns>Bestaan van de key.</returns>
        private static bool KeyExist(NameValueCollection nv, string key) {
            // Matching is case-insensitive; the loop checks every key, so the cost grows with the
            // number of keys.
            foreach (string k in nv.Keys) {
                if (StringComparer.InvariantCultureIgnoreCase.Equals(key, k)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Neemt arguments en breekt deze op in losse strings. Houdt rekening met aanhalingstekens.
        /// </summary>
        /// <param name="arguments">Argumenten zoals deze worden meegegeven in het command-prompt.</param>
        /// <returns>Array met de losse parameters.</returns>
        public static string[] Parse(string arguments) {
            // A null input yields null, which the string constructor passes on, giving an empty
            // Values.
            if (arguments == null) {
                return null;
            }
            int firstPosition = 0;
            bool quotes = false;
            // Text before an opening quote stays part of the token, as in -config:"my file.json".
            string prefix = "";
            List<string> sl = new List<string>();
            for (int i = 0; i < arguments.Length; i++) {
                // Spaces split tokens only outside quotes; runs of spaces produce no empty tokens.
                if (arguments[i] == ' ') {
                    if (!quotes) {
                        if (i - firstPosition > 0) {
                            sl.Add(arguments.Substring(firstPosition, i - firstPosition));
                        }
                        firstPosition = i + 1;
                    }
                } else if (arguments[i] == '"') {
                    // A closing quote ends the token even when empty, so "" yields an empty string
                    // argument.
                    if (quotes) {
                        sl.Add(prefix + arguments.Substring(firstPosition, i - firstPosition));
                        prefix = "";
                    } else {
                        prefix = arguments.Substring(firstPosition, i - firstPosition);
                    }
                    // The quote character itself is skipped in both cases.
                    firstPosition = i + 1;
                    quotes = !quotes;
                }
            }
            // The last token gets no trailing space; an unclosed quote keeps its remainder as one
            // token.
            if (firstPosition < arguments.Length) {
                sl.Add(prefix + arguments.Remove(0, firstPosition));
            }
            return sl.ToArray();
        }
    }
}
