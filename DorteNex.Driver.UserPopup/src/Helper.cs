/*
 * Helpers for the client's print jobs. They read a job's binary key and value block into a
 * JobUIInfo, turn a job's page images into a temporary PDF, and load or save the app-wide and
 * per-user JSON settings, keeping a remembered password encrypted on disk. They also append to a
 * log file capped at 10 MB, map native print settings structures onto ticket and settings objects,
 * and create a named shared-memory section with a restricted access list. Init must run first,
 * since it sets the per-user paths that logging, temp files, EnsureSecureString and CheckConfig
 * rely on. After that, EnsureSecureString loads the key that CheckConfig then uses to decrypt.
 */
using Lorvara;
using Lorvara.PDF;
using Lorvara.Security;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static Lorvara.Win32;

namespace DorteNex.Driver.UserPopup
{
    #region JOBUIINFO
    /// <summary>
    /// Holds one job's state across the helpers below. ReadJobInfo fills the first six properties,
    /// ConvertDevmodeToPrintTicket fills Ticket, ConvertTalvetorSettingsToSettingsInfo fills
    /// Settings, and ConvertToPDFInternal reads PageFiles and sets FileStream.
    /// </summary>
    public class JobUIInfo
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Product { get; set; }
        public string Icon { get; set; }
        public int? Page { get; set; }
        public DateTime? Started { get; set; }
        public DateTime? Uploaded { get; set; }
        public DateTime? Finished { get; set; }
        public DateTime? Error { get; set; }
        public string ErrorMessage { get; set; }
        public PrintTicket Ticket { get; set; }
        /// <summary>
        /// Set by ConvertToPDFInternal to a read-only stream on a temp file opened without sharing.
        /// Nothing else can open that file until the stream is disposed.
        /// </summary>
        public FileStream FileStream { get; set; }
        public int? UploadProgress { get; set; }
        public CancellationTokenSource TokenSource { get; set; }
        public string[] ApiIds { get; set; }
        public Task UpdateSettingsTask { get; set; }
        public bool MarkedForDeletion { get; set; }
        public SettingsInfo Settings { get; set; }
        public string Parent { get; set; }
        /// <summary>
        /// Each entry's image file becomes one PDF page, in array order. Its Resolution sets the
        /// physical page size.
        /// </summary>
        public FilenameRes[] PageFiles { get; set; }
    }
    #endregion

    #region SETTINGSINFO
    /// <summary>
    /// Each flag is true only when the matching field of the native settings structure equals
    /// exactly 1.
    /// </summary>
    public class SettingsInfo
    {
        public bool ForceBlack { get; set; }
        public bool ForceDuplex { get; set; }
        public bool ForceCollate { get; set; }
        public bool HideStaple { get; set; }
        public bool HidePunch { get; set; }
    }
    #endregion

    #region PAHOMESSAGE
    /// <summary>
    /// The lower-case property names are kept as written, so Newtonsoft serializes them under those
    /// exact names.
    /// </summary>
    public class PahoMessage
    {
        public string topic { get; set; }
        public string payloadString { get; set; }
    }
    #endregion

    #region FILENAMERES
    public class FilenameRes
    {
        public string Filename { get; set; }
        /// <summary>
        /// Dots per inch of the image. ProcessPage divides the pixel size by it, so it must be
        /// non-zero.
        /// </summary>
        public int Resolution { get; set; }
    }
    #endregion

    #region MEMORYMAPPEDFILESECURITY
    /// <summary><see cref="MemoryMappedFileSecurity"/> class.</summary>
    public class MemoryMappedFileSecurity : ObjectSecurity<System.IO.MemoryMappedFiles.MemoryMappedFileRights>
    {
        #region Constructors

        /// <summary><see cref="MemoryMappedFileSecurity"/> constructor.</summary>
        public MemoryMappedFileSecurity() : base(false, ResourceType.KernelObject) { }

        /// <summary><see cref="MemoryMappedFileSecurity"/> constructor.</summary>
        /// <param name="safeHandle"></param>
        /// <param name="includeSections"></param>
        [System.Security.SecuritySafeCritical]
        internal MemoryMappedFileSecurity(Microsoft.Win32.SafeHandles.SafeFileHandle safeHandle, AccessControlSections includeSections)
            : base(false, ResourceType.KernelObject, safeHandle, includeSections)
        {
        }

        /// <summary><see cref="MemoryMappedFileSecurity"/> persist handler.</summary>
        /// <param name="handle"></param>
        [System.Security.SecuritySafeCritical]
        internal void PersistHandle(System.Runtime.InteropServices.SafeHandle handle)
        {
            // Writes this object's access rules onto the kernel object behind the given handle.
            // The public constructor only builds an in-memory descriptor.
            Persist(handle);
        }
        #endregion Constructors
    }
    #endregion

    #region CONFIGFILE
    /// <summary>
    /// Newtonsoft fills these public fields by name from the app-folder config.json. Keys missing
    /// from the file leave false for the bool fields and null for the others. CheckConfig rejects
    /// the file when dortenexapi or kuarioapi is empty.
    /// </summary>
    public class ConfigFile
    {
        public bool topmost;
        public bool legacyloginfirst;
        public bool legacyloginonly;
        public string fixedlegacyuser;
        public string updateapi;
        public string dortenexapi;
        public bool rememberusername;
        public bool rememberpassword;
        /// <summary>
        /// Both timers are nullable, so an absent key can be told apart from an explicit zero.
        /// </summary>
        public int? logouttimer;
        public bool refreshtimer;
        public bool hidealljobs;
        public bool showlastjob;
        public bool showpagenum;
        public int? hidetimer;
        public string kuarioapi;
        public string mqtt;
        public bool qrcodelogin;
        public bool anonymouslogin;
        public bool showprintcode;
    }
    #endregion

    #region EXTENSION
    static partial class Extension
    {
        /// <summary>
        /// Closes each stream and then deletes its file, so the arrays passed here must only hold
        /// temporary files.
        /// </summary>
        public static void Dispose(this FileStream[] files)
        {
            // A null entry fails the type test and is skipped. If a delete throws, the streams
            // after it in the array stay open.
            foreach (FileStream fs in files)
            {
                if (fs is FileStream)
                {
                    // The path is captured and the stream closed before deleting, because the open
                    // handle would otherwise keep the file in use.
                    string s = fs.Name;
                    fs.Dispose();
                    System.IO.File.Delete(s);
                }
            }
        }

        /// <summary>
        /// Disposes the source stream after copying it.
        /// </summary>
        public static byte[] ReadBytes(this Stream strm)
        {
            // The stream is copied from its current position, not from the start. The using block
            // disposes it even when CopyTo throws.
            using (strm)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    strm.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        public static byte[] ReadBytesAndClose(this Stream strm)
        {
            using (strm)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    strm.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        public static unsafe int GetCustomFormatInt32(this byte[] data)
        {
            if (data == null || data.Length < sizeof(int))
            {
                throw new ArgumentException("Data is too short.", nameof(data));
            }
            fixed (byte* pnt_data = data)
            {
                // Reads the first four bytes in the machine's native byte order; extra bytes
                // beyond four are ignored.
                return *(int*)pnt_data;
            }
        }

        /// <summary>
        /// The unsigned counterpart of GetCustomFormatInt32. On a little-endian machine the bytes
        /// 2C 01 00 00 give 300.
        /// </summary>
        public static unsafe uint GetCustomFormatUInt32(this byte[] data)
        {
            if (data == null || data.Length < sizeof(uint))
            {
                throw new ArgumentException("Data is too short.", nameof(data));
            }
            fixed (byte* pnt_data = data)
            {
                return *(uint*)pnt_data;
            }
        }

        /// <summary>
        /// Reads the next four bytes as an unsigned length or total. This is the building block of
        /// the length-prefixed format parsed below.
        /// </summary>
        public static unsafe uint ReadCustomFormatUInt32(this Stream strm)
        {
            byte[] buffer = strm.ReadBytes(4);
            // Fewer than four bytes left in the stream ends in EndOfStreamException rather than a
            // partial value.
            if (buffer == null || buffer.Length < sizeof(uint))
            {
                throw new EndOfStreamException();
            }
            fixed (byte* pnt_data = buffer)
            {
                return *(uint*)pnt_data;
            }
        }

        /// <summary>
        /// Each field is a 4-byte length followed by that many bytes. The out parameter receives
        /// the bytes, and the return value is the count consumed.
        /// </summary>
        public static uint ReadCustomFormatData(this Stream strm, out byte[] data)
        {
            uint len = strm.ReadCustomFormatUInt32();
            // Rejects lengths that cannot fit an int or that run past the end of a seekable stream
            // before any buffer is allocated.
            if (len > int.MaxValue || (strm.CanSeek && len > strm.Length - strm.Position))
            {
                throw new EndOfStreamException();
            }
            data = strm.ReadBytes((int)len);
            // A short read on a non-seekable stream is caught here, after the read, since the
            // length could not be checked beforehand.
            if (data == null || data.Length != (int)len)
            {
                throw new EndOfStreamException();
            }
            // Returns the bytes consumed including the 4-byte length prefix, e.g. a 10-byte
            // payload counts as 14.
            return 4U + len;
        }

        /// <summary>
        /// A pair is two fields in a row, the key then the value. For key "Page" with a 4-byte
        /// value, the size is 4+8+4+4 = 20.
        /// </summary>
        public static uint ReadCustomFormatDataPair(this Stream strm, out (string key, byte[] value) pair)
        {
            uint size;
            size = strm.ReadCustomFormatData(out byte[] name);
            size += strm.ReadCustomFormatData(out byte[] data);
            // Keys are UTF-16 encoded, so a key of "Page" occupies 8 bytes.
            pair = (Encoding.Unicode.GetString(name), data);
            return size;
        }

        /// <summary>
        /// The block is a run of pairs followed by a trailing 32-bit total, which must equal the
        /// summed sizes of all pairs.
        /// </summary>
        public static Dictionary<string, object> ReadCustomFormatInfo(this Stream strm)
        {
            // The whole source is copied into memory and closed first, so the caller's stream is
            // consumed even when parsing later fails.
            using (MemoryStream ms = new MemoryStream(strm.ReadBytesAndClose()))
            {
                uint calpos = 0U;
                Dictionary<string, object> dict = new Dictionary<string, object>();
                // The loop stops while at least four bytes remain, because the stream ends with a
                // 32-bit total of all pair sizes read before it.
                while (ms.Position < ms.Length - sizeof(uint))
                {
                    calpos += ms.ReadCustomFormatDataPair(out (string key, byte[] value) pair);
                    // "Page" must be tested before the "^Page[0-9]+" pattern; the order of these
                    // branches decides the stored type.
                    if (pair.key == "Page")
                    {
                        dict[pair.key] = pair.value.GetCustomFormatInt32();
                    }
                    else if (Regex.IsMatch(pair.key, "^Page[0-9]+"))
                    {
                        dict[pair.key] = pair.value;
                    }
                    else if (Regex.IsMatch(pair.key, "^PageRes[0-9]+"))
                    {
                        dict[pair.key] = pair.value.GetCustomFormatUInt32();
                    }
                    else if (pair.key == "Devmode" || pair.key == "Settings")
                    {
                        dict[pair.key] = pair.value;
                    }
                    else
                    {
                        dict[pair.key] = Encoding.Unicode.GetString(pair.value);
                    }
                }
                // Worked case: one 20-byte "Page" pair plus a trailer of 20 makes 24 bytes. The
                // loop runs once, since 0 < 20 and then 20 < 20 fails, and the trailer matches, so
                // the dictionary is returned. An empty stream skips the loop and throws
                // EndOfStreamException when reading the trailer.
                uint calchecksize = ms.ReadCustomFormatUInt32();
                // A size mismatch makes the whole block invalid and returns null, so callers must
                // handle null rather than a partial dictionary.
                return calpos == calchecksize ? dict : null;
            }
        }

        /// <summary>
        /// Returns null for a null dictionary, so a failed size check flows through as a null job.
        /// </summary>
        public static JobUIInfo ReadJobInfo(this Dictionary<string, object> dict)
        {
            // Keys not listed below are ignored. A repeated key in the block has already
            // overwritten the earlier value in the dictionary.
            if (dict == null) return null;
            JobUIInfo info = new JobUIInfo();
            // Each cast matches the type ReadCustomFormatInfo stored for that key. Page was boxed
            // as int, so unboxing it as int succeeds. The other listed keys hold strings.
            foreach (KeyValuePair<string, object> kv in dict)
            {
                if (kv.Key == "UniqueId") info.UniqueId = (string)kv.Value;
                else if (kv.Key == "Name") info.Name = (string)kv.Value;
                else if (kv.Key == "Description") info.Description = (string)kv.Value;
                else if (kv.Key == "Product") info.Product = (string)kv.Value;
                else if (kv.Key == "Icon") info.Icon = (string)kv.Value;
                else if (kv.Key == "Page") info.Page = (int)kv.Value;
            }
            return info;
        }
    }

    static partial class Extension
    {
        /// <summary>
        /// Null, the empty string and "-" all count as "no option".
        /// </summary>
        public static bool IsNullOption(this string arg)
        {
            return string.IsNullOrEmpty(arg) || string.Equals(arg, "-");
        }

        /// <summary>
        /// Builds the attribute pairs for one option: "value" set to key, plus "selected" when key
        /// matches the current value. For example, "A4".AdditionalAttributes("a4") yields value=a4
        /// and selected, and "-".AdditionalAttributes("") also yields selected.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> AdditionalAttributes(this string value, string key)
        {
            yield return new KeyValuePair<string, object>("value", key);
            // Treats empty and "-" as the same unset option, and otherwise compares
            // case-insensitively.
            if ((key.IsNullOption() && value.IsNullOption()) || string.Equals(key, value, StringComparison.InvariantCultureIgnoreCase))
            {
                yield return new KeyValuePair<string, object>("selected", "selected");
            }
        }
    }

    static partial class Extension
    {
        /// <summary>
        /// Unwraps a Task&lt;Task&gt; so the inner task is awaited too, blocking the calling thread
        /// until both finish.
        /// </summary>
        public static void EnsureDone(this Task task)
        {
            // Task.Factory.StartNew with an async lambda yields a Task<Task>. Awaiting only the
            // outer task would return before the inner work finished.
            if (task is Task<Task> task1)
            {
                task1.GetAwaiter().GetResult()?.GetAwaiter().GetResult();
            }
            else
            {
                task.GetAwaiter().GetResult();
            }
        }
    }

    static partial class Extension
    {
        /// <summary>
        /// Failures in the JS call are logged and swallowed, so callers never see them.
        /// </summary>
        public static async Task InvokeSafeAsync(this IJSRuntime runtime, string method, params object[] args)
        {
            try
            {
                // The params array is handed on as the argument list of the JS call.
                await runtime.InvokeVoidAsync(method, args);
            }
            catch (Exception ex)
            {
                // Because the exception is logged and not rethrown, the returned task always
                // completes successfully.
                Helper.LogFileWriteLine(ex);
            }
        }
    }

    #endregion

    /// <summary>
    /// Static state set by Init and CheckConfig is shared by the whole process. Nothing here resets
    /// it, so later calls reuse the first values.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// 5 × 365 days; leap days are not counted.
        /// </summary>
        public static readonly TimeSpan FiveYears = TimeSpan.FromDays(1825);

        /// <summary>
        /// Throws at type initialisation if the assembly has no AssemblyTitleAttribute.
        /// </summary>
        public static readonly string AppName = ((AssemblyTitleAttribute[])typeof(Program).Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false))[0].Title;

        /// <summary>
        /// Taken from the assembly name. It names the log file that Init sets up.
        /// </summary>
        public static readonly string AppExeName = typeof(Helper).Assembly.GetName().Name;

        public static readonly string AppPath = Path.GetDirectoryName(typeof(Program).Assembly.Location);

        /// <summary>
        /// The roaming profile location is the default. LocalAppDataPath is used only when the
        /// uselocalapp.data marker exists and none of its listed directories exist.
        /// </summary>
        private static readonly string AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALVETOR", "Print");

        private static readonly string LocalAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALVETOR", "Print");

        /// <summary>
        /// These user paths stay null until Init runs.
        /// </summary>
        public static string UserConfigPath;

        public static string UserSecureString;

        public static string UserSecureStringPath;

        /// <summary>
        /// The app-wide settings file lives next to the executable, separate from the per-user file
        /// under the user path.
        /// </summary>
        public static readonly string ConfigPath = Path.Combine(AppPath, "config.json");

        public static string BlazorUserPath;

        public static string TempFilesWorkingPath;

        /// <summary>
        /// A fixed salt passed with the generated key to both Encrypt and Decrypt. Changing it
        /// makes stored passwords undecryptable.
        /// </summary>
        public static readonly byte[] UserSecureSalt = Convert.FromBase64String("UExBQ0VIT0xERVJTQUxUMQ==");

        /// <summary>
        /// Null until Init runs. LogFileWriteLineInternal then fails on the lock and its outer
        /// catch drops the line.
        /// </summary>
        private static FileInfo LogFile;

        public static ConfigFile Config;

        /// <summary>
        /// Holds the decrypted password in memory. Only SaveUserConfig re-encrypts it when writing.
        /// </summary>
        internal static UserConfig UserConfig;

        #region OPENMAINPAGE
        /// <summary>
        /// Sets the user paths and creates the WebView and TempFiles folders. It does not create
        /// the log or the user config file.
        /// </summary>
        public static void Init()
        {
            // The marker file's presence, not its path, selects local storage. Its contents list
            // candidate directories.
            string usertoplevelpath = Path.Combine(AppPath, "uselocalapp.data");
            // When the marker file exists, the first listed directory that exists wins, falling
            // back to local app data.
            if (File.Exists(usertoplevelpath))
            {
                string redirectpath = GetLocalPathRedirect(usertoplevelpath);
                usertoplevelpath = redirectpath is null ? LocalAppDataPath : redirectpath;
            }
            else
            {
                usertoplevelpath = AppDataPath;
            }
            // The config, key file and log sit directly in the chosen folder, shared by every
            // session of the same user.
            UserConfigPath = Path.Combine(usertoplevelpath, "config.json");
            UserSecureStringPath = Path.Combine(usertoplevelpath, "string.sec");
            LogFile = new FileInfo(Path.Combine(usertoplevelpath, AppExeName + ".log"));
            // Per-session folders keep WebView data and temp files apart for users signed into
            // separate sessions.
            BlazorUserPath = EnsureDirectory(Path.Combine(usertoplevelpath, "WebView", Process.GetCurrentProcess().SessionId.ToString()));
            TempFilesWorkingPath = EnsureDirectory(Path.Combine(usertoplevelpath, "TempFiles", Process.GetCurrentProcess().SessionId.ToString()));
        }

        /// <summary>
        /// CreateDirectory also creates missing parent folders, so the per-session paths can be
        /// built in one call.
        /// </summary>
        private static string EnsureDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Each line is treated as a directory path, untrimmed, and the first that exists is
        /// returned. An empty file or no existing directory gives null.
        /// </summary>
        private static string GetLocalPathRedirect(string path)
        {
            string[] localcheck = File.ReadAllLines(path);
            if (localcheck != null && localcheck.Length > 0)
            {
                foreach (string localpath in localcheck)
                {
                    if (Directory.Exists(localpath))
                    {
                        return localpath;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns only a random path under the session's TempFiles folder. No file is created
        /// until a caller writes it.
        /// </summary>
        public static string GetTempFileName()
        {
            return Path.Combine(TempFilesWorkingPath, Path.GetRandomFileName());
        }

        /// <summary>
        /// Must run after Init and before CheckConfig, which uses the key to decrypt the saved
        /// password.
        /// </summary>
        public static void EnsureSecureString()
        {
            if (!File.Exists(UserSecureStringPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(UserSecureStringPath));
                // Created only once; deleting this file makes every stored password undecryptable,
                // and CheckConfig then clears it.
                File.WriteAllText(UserSecureStringPath, Cryptography.GeneratePassword(16));
            }
            // The file's full text, including any line ending, is the key.
            UserSecureString = File.ReadAllText(UserSecureStringPath);
        }

        /// <summary>
        /// A missing file, or JSON that is just null, yields default(T), which is null for the
        /// reference types used here.
        /// </summary>
        private static T OpenConfig<T>(string path)
        {
            if (File.Exists(path))
            {
                // Byte-order-mark detection is on, so UTF-8 and UTF-16 files with a BOM are both
                // read correctly.
                using (StreamReader sr = new StreamReader(path, true))
                {
                    return JsonConvert.DeserializeObject<T>(sr.ReadToEnd());
                }
            }
            return default(T);
        }

        public static IDictionary<string, object> OpenConfigDictionary()
        {
            return OpenConfig<IDictionary<string, object>>(ConfigPath);
        }

        /// <summary>
        /// Writes compact JSON and replaces the whole file. Any keys not in the object are lost.
        /// </summary>
        public static void SaveConfig(string path, object data)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(data), Encoding.UTF8);
        }

        /// <summary>
        /// Writes the app-folder config, indented. Unlike SaveConfig, the path is fixed to
        /// ConfigPath.
        /// </summary>
        public static void SaveConfigDictionary(IDictionary<string, object> data)
        {
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(data, Formatting.Indented), Encoding.UTF8);
        }

        /// <summary>
        /// Requires Init and EnsureSecureString first, as it uses their paths and key.
        /// </summary>
        public static void CheckConfig()
        {
            // load config file
            Config = OpenConfig<ConfigFile>(ConfigPath);
            // A missing file and an empty dortenexapi fail the same way, stopping start-up with a
            // generic exception.
            if (Config is null || string.IsNullOrEmpty(Config.dortenexapi))
            {
                throw new Exception("Invalid Config");
            }
            // load user file
            UserConfig = OpenConfig<UserConfig>(UserConfigPath);
            // A missing user file is not an error. A fresh object stands in, with nothing
            // remembered.
            if (UserConfig is null)
            {
                UserConfig = new UserConfig();
            }
            // decrypt password if exists
            if (!string.IsNullOrEmpty(UserConfig.password))
            {
                try
                {
                    // Any decryption or Base64 failure drops the saved password instead of
                    // stopping start-up.
                    UserConfig.password = Encoding.UTF8.GetString(Cryptography.Decrypt(Convert.FromBase64String(UserConfig.password), UserSecureString, UserSecureSalt, 100));
                }
                catch (Exception)
                {
                    UserConfig.password = null;
                }
            }
            // Also requires kuarioapi, so both API settings must be present.
            CheckConfigEx();
        }

        /// <summary>
        /// Does nothing unless the app config allows remembering usernames. Passing remember false
        /// keeps the stored username, only flipping the flag.
        /// </summary>
        public static void SaveUsernameIfNecessary(string username, bool remember)
        {
            if (Config.rememberusername)
            {
                bool needsave = false;
                if (UserConfig.rememberusername != remember)
                {
                    UserConfig.rememberusername = remember;
                    needsave = true;
                }
                // An empty username is never written. A repeated, unchanged username does not
                // count as a change.
                if (remember && !string.IsNullOrEmpty(username) && !string.Equals(username, UserConfig.username))
                {
                    UserConfig.username = username;
                    needsave = true;
                }
                // The file is written only on a real change. For example, a stored user "a" with
                // remember true, called with ("a", true), writes nothing.
                if (needsave)
                {
                    try
                    {
                        SaveUserConfig();
                    }
                    catch (Exception ex)
                    {
                        LogFileWriteLine(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the user file with the password encrypted and Base64 encoded; in memory it stays
        /// as CheckConfig decrypted it.
        /// </summary>
        private static void SaveUserConfig()
        {
            // The JSON object is a snapshot. Replacing its password leaves the in-memory
            // UserConfig plaintext untouched.
            var stored = JObject.FromObject(UserConfig);
            if (!string.IsNullOrEmpty(UserConfig.password))
                stored["password"] = Convert.ToBase64String(Cryptography.Encrypt(Encoding.UTF8.GetBytes(UserConfig.password), UserSecureString, UserSecureSalt, 100));
            // Save failures propagate here. Both public callers catch and log them.
            SaveConfig(UserConfigPath, stored);
        }

        /// <summary>
        /// Stores the password encrypted and Base64 encoded; an empty password clears both it and
        /// its ticks.
        /// </summary>
        public static void SavePassword(string pwd, long ticks)
        {
            // When the app config disallows remembering, the in-memory password and ticks are not
            // touched either.
            if (Config.rememberpassword)
            {
                if (string.IsNullOrEmpty(pwd))
                {
                    UserConfig.password = null;
                    UserConfig.passwordticks = 0L;
                }
                else
                {
                    UserConfig.password = pwd;
                    UserConfig.passwordticks = ticks;
                }
                try
                {
                    SaveUserConfig();
                }
                catch (Exception ex)
                {
                    LogFileWriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Returns a whole percentage, truncated, and capped at 100, so a position past the length
        /// still reports 100.
        /// </summary>
        public static int CalculateProgress(long position, long length)
        {
            // A zero length gives NaN or infinity before the cast, so callers should pass a
            // positive length; e.g. 250 of 1000 gives 25.
            int progress = (int)(((double)position / length) * 100);
            return progress <= 100 ? progress : 100;
        }

        /// <summary>
        /// The log line holds the timestamp, the thread id, the throwing method as Type.Method when
        /// known, and the message. The stack trace is not written. A null exception writes nothing.
        /// </summary>
        public static void LogFileWriteLine(Exception ex)
        {
            if (ex != null)
            {
                string target = null;
                if (ex.TargetSite != null)
                    target = ex.TargetSite.DeclaringType.FullName + "." + ex.TargetSite.Name;
                LogFileWriteLineInternal(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} [{1}] {2} {3}", DateTime.Now, GetCurrentThreadId(), target, ex.Message));
            }
        }

        public static void LogFileWriteLine(string content)
        {
            LogFileWriteLineInternal(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, GetCurrentThreadId(), content));
        }

        /// <summary>
        /// Every logging path ends here. All failures are swallowed so that logging can never throw
        /// into the caller.
        /// </summary>
        private static void LogFileWriteLineInternal(string content)
        {
            try
            {
                // The shared FileInfo is the lock, so concurrent writers in this process append
                // one line at a time.
                lock (LogFile)
                {
                    if (!LogFile.Directory.Exists) LogFile.Directory.Create();
                    // FileInfo caches Exists and Length, so it must be refreshed before the size
                    // check or a stale length would be tested.
                    LogFile.Refresh();
                    try
                    {
                        // The log is deleted once it passes 10 MB rather than rotated, so older
                        // entries are lost.
                        if (LogFile.Exists && LogFile.Length > 10485760)
                        {
                            LogFile.Delete();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    // AppendText creates the file again after a size-triggered delete.
                    using (StreamWriter sw = LogFile.AppendText())
                    {
                        sw.WriteLine(content);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region PRINTERFORMAT
        /// <summary>
        /// Every job goes through the image-to-PDF path. It needs PageFiles filled and Init already
        /// run for the temp folder.
        /// </summary>
        public static void EnsureDocumentFormat(JobUIInfo doc)
        {
            ConvertToPDFInternal(doc);
        }

        /// <summary>
        /// The Bitmap is used only for pixel dimensions. The image bytes placed in the PDF are read
        /// again from the file.
        /// </summary>
        private static void ProcessPage(LorvaraPDF pdf, Bitmap bm, FilenameRes page)
        {
            // Page size in inches from pixels and DPI, e.g. 1700 by 2200 pixels at 200 DPI gives
            // 8.5 by 11.
            double pdf_width = (double)bm.Width / page.Resolution;
            double pdf_height = (double)bm.Height / page.Resolution;
            pdf.SetMeasurementUnits(2);
            pdf.SetPageDimensions(pdf_width, pdf_height);
            pdf.SelectImage(pdf.AddImageFromString(File.ReadAllBytes(page.Filename), 0));
            pdf.DrawImage(0, 0, pdf_width, pdf_height);
        }

        /// <summary>
        /// Builds one page per entry in PageFiles. Each page is sized from its own image and
        /// resolution, so pages in one document may differ in size.
        /// </summary>
        private static void ConvertToPDFInternal(JobUIInfo doc)
        {
            string temp = GetTempFileName();
            using (LorvaraPDF pdf = new LorvaraPDF())
            {
                pdf.SetInformation(5, "TALVETOR");
                pdf.SetInformation(6, "TALVETOR");

                pdf.SetOrigin(1);

                for (int page = 0; page < doc.PageFiles.Length; page++)
                {
                    // The PDF starts with one page, so only later pages need NewPage.
                    if (page > 0)
                    {
                        pdf.SelectPage(pdf.NewPage());
                    }
                    // The bitmap is disposed after each page, so no more than one page image is
                    // decoded at a time.
                    using (Bitmap bm = new Bitmap(doc.PageFiles[page].Filename))
                    {
                        ProcessPage(pdf, bm, doc.PageFiles[page]);
                    }
                }
                
                // Saving goes to a fresh random temp path, so an earlier job's file is never
                // overwritten.
                if (!EnsureSaved(pdf, temp))
                {
                    throw new Exception("Cannot Save to Temp File.");
                }
                // The temp file is opened without sharing; the caller owns this stream and the
                // file.
                doc.FileStream = new FileStream(temp, FileMode.Open, FileAccess.Read, FileShare.None);
            }
        }

        /// <summary>
        /// The library reports failure as 0. Three failures sleep three times, about 1.5 seconds,
        /// before returning false.
        /// </summary>
        private static bool EnsureSaved(LorvaraPDF pdf, string temp)
        {
            // Tries to save up to three times, waiting half a second after each failure.
            for (int i = 0; i < 3; i++)
            {
                if (pdf.SaveToFile(temp) == 0)
                {
                    Thread.Sleep(500);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region PROCESSNAME
        /// <summary>
        /// Prefers the description unless it looks like a file name. ("tool.exe", "Tool") gives
        /// "Tool", ("", "Tool") gives "Tool", and ("Editor", "Tool") gives "Editor".
        /// </summary>
        public static string GetBestProcessName(string description, string product)
        {
            if (string.IsNullOrEmpty(description))
                return product;
            if (string.IsNullOrEmpty(product))
                return description;
            // An executable-style description is less readable than the product name.
            if (description.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                return product;
            else
                return description;
        }
        #endregion

        #region SETTINGS PAGE
        /// <summary>
        /// Fills only the fields set below. Any exception inside is swallowed, so a bad buffer
        /// leaves the ticket partly or wholly unchanged.
        /// </summary>
        public static unsafe void ConvertDevmodeToPrintTicket(PrintTicket pt, byte[] devmode)
        {
            try
            {
                // Buffers shorter than the expected structure are ignored, leaving the ticket
                // unchanged.
                if (devmode == null || devmode.Length < sizeof(DEVMODEANDEXTRA))
                {
                    return;
                }
                // The buffer is pinned and read in place as the combined structure. The fields
                // come from the structure's fixed offsets.
                fixed (byte* pin_buffer = devmode)
                {
                    DEVMODEANDEXTRA* dmae = (DEVMODEANDEXTRA*)pin_buffer;
                    pt.Copies = dmae->dm.dmPaperFlagsDisplayFlags.dmPaperFlags.dmCopies;
                    pt.Color = dmae->extra.Color == 2;
                    pt.Collate = dmae->dm.dmCollate == 1;
                    // Per the DEVMODE duplex values, any value above 1 counts as two-sided
                    // printing.
                    pt.Duplex = dmae->dm.dmDuplex > 1;
                    pt.DPI = dmae->dm.dmPaperFlagsDisplayFlags.dmPaperFlags.dmPrintQuality;
                    // Out-of-range quality falls back to the vertical resolution, then to 200 DPI.
                    if (pt.DPI < 100 || pt.DPI > 600)
                    {
                        pt.DPI = dmae->dm.dmYResolution;
                        if (pt.DPI < 100 || pt.DPI > 600)
                        {
                            pt.DPI = 200;
                        }
                    }
                    // Only the listed codes map to named options. Any other value clears the
                    // option.
                    switch (dmae->extra.Staple)
                    {
                        case 20: pt.Staple = "staple-top-left"; break;
                        case 28: pt.Staple = "staple-dual-left"; break;
                        default: pt.Staple = null; break;
                    }
                    switch (dmae->extra.Punch)
                    {
                        case 74: pt.Punch = "punch-dual-left"; break;
                        case 82: pt.Punch = "punch-quad-left"; break;
                        default: pt.Punch = null; break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Case-sensitive comparison, except that null and empty count as equal. For example,
        /// (null, "") is true and ("a", "A") is false.
        /// </summary>
        public static bool CheckEquality(string a1, string a2)
        {
            if (string.Equals(a1, a2)) return true;
            if (string.IsNullOrEmpty(a1) && string.IsNullOrEmpty(a2)) return true;
            return false;
        }

        /// <summary>
        /// Returns the native mapping handle, which the caller owns and must close. Because the
        /// name is fixed, a second call opens the existing section rather than making a new one.
        /// </summary>
        public static unsafe HANDLE CreateSharedMemory(uint size)
        {
            MemoryMappedFileSecurity memoryMappedFileSecurity = new MemoryMappedFileSecurity();
            // The local system account may only read the mapping, while the current user gets full
            // control.
            memoryMappedFileSecurity.AddAccessRule(new AccessRule<System.IO.MemoryMappedFiles.MemoryMappedFileRights>(new SecurityIdentifier(WellKnownSidType.LocalSystemSid,
                null), System.IO.MemoryMappedFiles.MemoryMappedFileRights.Read, AccessControlType.Allow));
            memoryMappedFileSecurity.AddAccessRule(new AccessRule<System.IO.MemoryMappedFiles.MemoryMappedFileRights>(WindowsIdentity.GetCurrent().User,
                System.IO.MemoryMappedFiles.MemoryMappedFileRights.FullControl, AccessControlType.Allow));
            // The rules are flattened to a self-relative binary descriptor, which the native
            // security attributes can point to.
            byte[] sdBinaryForm = memoryMappedFileSecurity.GetSecurityDescriptorBinaryForm();
            fixed (byte* pin_bFormSD = sdBinaryForm)
            {
                // nLength must equal the structure size for the native call to accept it. A
                // non-inheritable handle stays out of child processes.
                SECURITY_ATTRIBUTES secAttrs = new SECURITY_ATTRIBUTES();
                secAttrs.nLength = (uint)sizeof(SECURITY_ATTRIBUTES);
                secAttrs.lpSecurityDescriptor = (nint)pin_bFormSD;
                secAttrs.bInheritHandle = false;
                // The descriptor buffer stays pinned until the mapping is created, as the
                // attributes point into it.
                return CreateFileMappingW(INVALID_HANDLE_VALUE, ref secAttrs, 4u, 0, size, GetSharedMemoryName());
            }
        }
        #endregion

        #region APPLICATIONINFO
        /// <summary>
        /// Formats with the invariant culture and appends CRLF. It costs nothing beyond the check
        /// when no debugger is attached.
        /// </summary>
        public static void WriteDebugLine(string format, params object[] args)
        {
            if (Debugger.IsAttached) OutputDebugString(string.Format(CultureInfo.InvariantCulture, format, args) + "\r\n");
        }

        public static string GetNotificatorPath()
        {
            return @"ComTalvetorPD3S";
        }

        /// <summary>
        /// The Local\ prefix puts the section in the current session's namespace, so each signed-in
        /// session gets its own.
        /// </summary>
        public static string GetSharedMemoryName()
        {
            return @"Local\TalvetorPrintCLX";
        }
        #endregion

        /// <summary>
        /// Runs last in CheckConfig, after the user file and password are loaded, so a missing
        /// kuarioapi still ends start-up with an exception.
        /// </summary>
        private static void CheckConfigEx()
        {
            if (string.IsNullOrEmpty(Config.kuarioapi))
            {
                throw new Exception("Invalid Config");
            }
        }

        /// <summary>
        /// Each flag is set only when its field equals exactly 1. Any other value, such as 2, reads
        /// as false.
        /// </summary>
        public static unsafe void ConvertTalvetorSettingsToSettingsInfo(SettingsInfo info, byte[] settings)
        {
            // Unlike the DEVMODE conversion, short settings data throws instead of being ignored.
            if (settings == null || settings.Length < sizeof(TalvetorSettings))
            {
                throw new ArgumentException("Settings data is too short.", nameof(settings));
            }
            fixed (byte* pin_settings = settings)
            {
                // The structure is copied out of the pinned buffer before its fields are read, so
                // later changes to the array do not affect the result.
                TalvetorSettings ks = *(TalvetorSettings*)pin_settings;
                info.ForceBlack = ks.ForceBlack == 1;
                info.ForceDuplex = ks.ForceDuplex == 1;
                info.ForceCollate = ks.ForceCollate == 1;
                info.HideStaple = ks.HideStaple == 1;
                info.HidePunch = ks.HidePunch == 1;
            }
        }
    }
}
