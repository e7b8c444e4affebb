/*
 * Applies values from a JSON file to static fields and properties of loaded classes by reflection,
 * and re-applies them whenever the file is written. Init registers the loaded assemblies, applies
 * the file once and starts a watcher; assemblies loaded afterwards get the file applied to their
 * own types from the AssemblyLoad handler. LoadSection flattens the JSON into dotted keys and
 * matches each key's prefix against a type's full name. ApplyValue then walks the remaining member
 * path, creating null intermediate objects, and SetValue builds the value through CreateObject and
 * CreateInstance. Every load runs under LoadLock, and errors for a single key are swallowed.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvara
{
    public static class AutoConfig
    {
        private const string JSON_FILE = "autoconfig.json";

        /// <summary>
        /// Token types that SetValue turns into the target type's default (a new value-type
        /// instance or null), and for which CreateInstance returns null; JSON null is among them,
        /// so a null in the file resets a member.
        /// </summary>
        private static readonly JTokenType[] UNSUPPORTED =
        {
            JTokenType.None,
            JTokenType.Bytes,
            JTokenType.Null,
            JTokenType.Constructor,
            JTokenType.Comment,
            JTokenType.Property,
            JTokenType.Raw,
            JTokenType.Undefined,
        };

        /// <summary>
        /// Every assembly seen so far, keyed by full name; TryAdd keeps the first entry registered
        /// under a name.
        /// </summary>
        private static ConcurrentDictionary<string, Auto> Assemblies = new ConcurrentDictionary<string, Auto>();

        /// <summary>
        /// Pairs an assembly with whether the file has been applied to it; GetTypes sets Init for
        /// every entry, and the load-event task sets it for its own.
        /// </summary>
        private class Auto
        {
            public bool Init;
            public Assembly Assm;
        }

        /// <summary>
        /// Watches the file's directory for writes to the file; it is replaced on each Init and is
        /// null when the file did not exist.
        /// </summary>
        private static FileSystemWatcher Watcher;

        /// <summary>
        /// Serialises Init, change reloads and load-event tasks, so reflection writes from two
        /// loads never interleave.
        /// </summary>
        private static object LoadLock = new object();

        /// <summary>
        /// Full path of the active file, or null when the last Init found no file;
        /// File.Exists(null) is false, so a null here disables both the load-event path and the
        /// change path.
        /// </summary>
        private static string Filename;

        /// <summary>
        /// Holds 1 while a change reload is waiting or running and 0 otherwise; it is swapped with
        /// Interlocked so that only one reload runs per burst of events.
        /// </summary>
        private static int Change;

        static AutoConfig()
        {
            // Hooks assembly loading when the class is first touched; assemblies loaded before
            // that point are registered by Init(filename) instead.
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
        }

        private static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // The entry is built before TryAdd so the task below holds its own reference; if the
            // name was already registered, this new entry is not the stored one.
            var x = new Auto { Assm = args.LoadedAssembly };
            Assemblies.TryAdd(args.LoadedAssembly.FullName, x);

            // Loading runs on the thread pool, off the thread that raised the assembly load.
            Task.Run(() =>
            {
                lock (LoadLock)
                {
                    // Init is checked under the lock, and only this assembly's types are passed;
                    // unlike GetTypes, they are not filtered to classes.
                    if (File.Exists(Filename) && !x.Init)
                    {
                        x.Init = true;
                        LoadSection(Filename, x.Assm.GetTypes());
                    }
                }
            });
        }

        public static void Init()
        {
            // Looks for autoconfig.json in the directory of the assembly that declares the calling
            // method, found one stack frame up.
            Init(Path.Combine(Path.GetDirectoryName(new StackFrame(1, false).GetMethod().DeclaringType.Assembly.Location), JSON_FILE));
        }

        /// <summary>
        /// Restarts configuration from the given file. When the file exists, every loaded assembly
        /// is registered, the whole file is applied to their classes and a watcher is started;
        /// otherwise Filename is cleared and no watcher runs.
        /// </summary>
        public static void Init(string filename)
        {
            lock (LoadLock)
            {
                // Disposing first means a second Init stops reacting to the old file even when the
                // new one does not exist.
                Watcher?.Dispose();
                Watcher = null;

                if (File.Exists(filename))
                {
                    // Kept in full, as the watcher reports full paths.
                    Filename = Path.GetFullPath(filename);

                    // TryAdd leaves assemblies that the load event has already added in place.
                    foreach (var assm in AppDomain.CurrentDomain.GetAssemblies())
                        Assemblies.TryAdd(assm.FullName, new Auto { Assm = assm });

                    // GetTypes marks every registered assembly as initialised, so pending
                    // load-event tasks for those assemblies skip their own load.
                    LoadSection(filename, GetTypes());

                    // The watcher reports only last-write changes to this one file name in its
                    // directory, without subdirectories.
                    Watcher = new FileSystemWatcher();
                    Watcher.Path = Path.GetDirectoryName(Filename);
                    Watcher.Filter = Path.GetFileName(filename);
                    Watcher.IncludeSubdirectories = false;
                    Watcher.NotifyFilter = NotifyFilters.LastWrite;
                    Watcher.Changed += Watcher_Changed;
                    Watcher.EnableRaisingEvents = true;
                }
                else
                    Filename = null;
            }
        }

        private static void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Names are compared ignoring case, as Windows file names are.
            if (string.Equals(Filename, e.FullPath, StringComparison.OrdinalIgnoreCase))
            {
                // Only the event that flips Change from 0 to 1 reloads; events raised during the
                // wait or the reload see 1 and are dropped.
                if (Interlocked.Exchange(ref Change, 1) == 0)
                {
                    try
                    {
                        // Waits one second so that a writer raising several events can finish
                        // before the file is read.
                        Thread.Sleep(1 * 1000);

                        // The file is checked again under the lock because it may have been
                        // removed during the wait.
                        lock (LoadLock)
                            if (File.Exists(Filename))
                                LoadSection(Filename, GetTypes());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref Change, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the whole file and applies it to the given types. Each flattened key is tried
        /// against every type. For example, "Ns.App.Port" goes to type Ns.App with the member path
        /// ["Port"], and a key that also starts with another type's full name is tried there as
        /// well. The type prefix is matched ignoring case; member names are not. A missing file or
        /// invalid JSON changes nothing.
        /// </summary>
        private static void LoadSection(string filename, Type[] types)
        {
            try
            {
                IEnumerable<KeyValuePair<string, JToken>> config;
                // The reader honours a byte order mark and falls back to UTF-8 without one.
                using (var reader = new StreamReader(filename, Encoding.UTF8, true))
                    config = FlattenConfig(0, JsonConvert.DeserializeObject(reader.ReadToEnd()) as JToken);

                foreach (var item in config)
                {
                    foreach (var type in types)
                    {
                        if (item.Key.StartsWith(type.FullName + ".", StringComparison.InvariantCultureIgnoreCase))
                        {
                            try
                            {
                                // The instance is null, so the first member on the path is read
                                // and written as a static member.
                                ApplyValue(type, null, item.Key.Substring(type.FullName.Length + 1).Split('.'), item.Value, types);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Collects every non-delegate class from all registered assemblies and marks each assembly
        /// as initialised, which lets the load-event task skip assemblies that a full load has
        /// already covered.
        /// </summary>
        private static Type[] GetTypes()
        {
            var types = new List<Type>();

            foreach (var auto in Assemblies.Values)
            {
                auto.Init = true;
                foreach (var type in auto.Assm.GetTypes())
                {
                    if (type.IsClass && !typeof(Delegate).IsAssignableFrom(type))
                        types.Add(type);
                }
            }

            return types.ToArray();
        }

        /// <summary>
        /// Turns a token into a map from dotted member path to value. skip is the length of a path
        /// prefix cut from each token's path, so paths come out relative to the token being
        /// flattened; a null token yields an empty map.
        /// </summary>
        private static Dictionary<string, JToken> FlattenConfig(int skip, JToken obj)
        {
            var flattenedConfig = new Dictionary<string, JToken>();

            if (obj != null)
                foreach (var item in obj)
                    FlattenDeep(skip, item, flattenedConfig);

            return flattenedConfig;
        }

        /// <summary>
        /// Nested objects are walked down to their leaves, and arrays and scalars become entries as
        /// they are. A property whose name starts with "@" makes its containing object an entry
        /// under that object's own path, so it can later be built as one value; the object's other
        /// properties still get their own entries.
        /// </summary>
        private static void FlattenDeep(int skip, JToken obj, Dictionary<string, JToken> dict)
        {
            if (obj.Type == JTokenType.Property)
            {
                // The stored token becomes that object's first property, which ApplyValue and
                // CreateObject recognise by its "@" name.
                if (((JProperty)obj).Name.StartsWith("@"))
                    obj = obj.Parent;
                else if (obj.First.Type == JTokenType.Object)
                {
                    foreach (var item in obj.First)
                        FlattenDeep(skip, item, dict);

                    return;
                }
            }

            AddFlattenDeep(skip, obj, dict);
        }

        private static void AddFlattenDeep(int skip, JToken obj, Dictionary<string, JToken> dict)
        {
            // The Json.NET path is reduced to dotted word runs, which drops bracket quoting: a
            // property "Ns.App" holding "Port" has the path "['Ns.App'].Port" and becomes
            // "Ns.App.Port". A path with no word characters becomes the empty key.
            var regex = Regex.Matches(obj.Path.Substring(skip), @"\w+(?:\.\w+)*", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            var path = string.Join(".", regex.Cast<Match>().Select(x => x.Value)).Trim('.');

            // A later token with the same reduced path overwrites an earlier one; for a property
            // the stored token is its value, and for an object it is its first property.
            dict[path] = obj.First;
        }

        private static MemberInfo GetMember(Type type, string member)
        {
            // Finds a field, property or nested type of any visibility, static or instance, by its
            // exact case-sensitive name; null means there is no match.
            return type.GetMember(member, MemberTypes.Field | MemberTypes.Property | MemberTypes.NestedType, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault();
        }

        /// <summary>
        /// Follows path from type (and instance, which is null for static members) to the last
        /// member and assigns value to it. Example: path ["Opts", "Port"] with 8080 reads Opts, or
        /// creates and stores a new Opts if it is null. The walk then stops at the int Port and
        /// calls SetValue with the Opts object as the owner.
        /// </summary>
        private static void ApplyValue(Type type, object instance, string[] path, JToken value, Type[] types)
        {
            Func<object, object> getValue = null;
            Action<object, object> setValue = null;
            object previous = instance;

            foreach (var name in path)
            {
                // previous keeps the owner of the member resolved in this step, and SetValue
                // writes to it.
                previous = instance;

                switch (GetMember(type, name))
                {
                    case FieldInfo field:
                        type = field.FieldType;
                        getValue = field.GetValue;
                        setValue = field.SetValue;
                        break;

                    case PropertyInfo property:
                        type = property.PropertyType;
                        getValue = property.GetValue;
                        setValue = property.SetValue;
                        break;

                    // A nested type switches to its static members, so "Outer.Inner.Field" reaches
                    // a nested class even though its full name uses "+".
                    case Type newType:
                        type = newType;
                        instance = null;
                        getValue = null;
                        setValue = null;
                        continue;

                    default:
                        // An unknown name ends the walk without setting anything.
                        return;
                }

                // An "@" value means an object to construct; the member just found becomes the
                // target, and any further names on the path are ignored.
                if ((value as JProperty)?.Name?.StartsWith("@") ?? false)
                {
                    value = value.Parent;
                    break;
                }

                // Non-class types (value types, interfaces), arrays and strings are leaves:
                // nothing is created for them and the walk stops.
                if (!type.IsClass || type.IsArray || type == typeof(string))
                    break;

                // A null class-typed member is created with its parameterless constructor and
                // stored before the next name is resolved on it.
                instance = getValue(previous);
                if (instance == null)
                {
                    instance = Activator.CreateInstance(type);
                    setValue(previous, instance);
                }
            }

            // No accessors remain when the path was empty or ended on a nested type, and then
            // nothing is set.
            if (getValue != null)
                SetValue(getValue, setValue, type, previous, value, types);
        }

        /// <summary>
        /// Converts value to type and stores it on instance. Collections given as JSON arrays are
        /// refilled in place through the object read by getValue, while arrays are replaced by a
        /// new array. An array token for any other type is ignored, and every non-array token is
        /// built by CreateObject and assigned.
        /// </summary>
        private static void SetValue(Func<object, object> getValue, Action<object, object> setValue, Type type, object instance, JToken value, Type[] types)
        {
            if (UNSUPPORTED.Contains(value.Type))
            {
                setValue(instance, type.IsValueType ? Activator.CreateInstance(type) : null);
                return;
            }

            if (value.Type == JTokenType.Array)
            {
                // Each array element is an object of string pairs: [{"a":"1"},{"b":"2"}] sets the
                // keys a and b, and a repeated key keeps the last value.
                if (typeof(NameValueCollection).IsAssignableFrom(type))
                {
                    var collection = (NameValueCollection)getValue(instance);
                    collection.Clear();

                    var dict = CreateDictionary(typeof(string), typeof(string), value, types);
                    foreach (dynamic item in dict)
                        collection[(string)item.Key] = (string)item.Value;
                }
                else if (typeof(IDictionary).IsAssignableFrom(type))
                {
                    var dict = (IDictionary)getValue(instance);

                    // Key and value types come from the type's Add method; this lookup runs before
                    // Clear, so a failure here leaves the old entries in place.
                    var args = type.GetMethod("Add").GetParameters().Select(x => x.ParameterType).ToArray();
                    dict.Clear();

                    foreach (dynamic item in CreateDictionary(args[0], args[1], value, types))
                        dict[item.Key] = item.Value;
                }
                else if (type.IsArray)
                {
                    var itemType = type.GetElementType();
                    // CreateArray returns an untyped ArrayList, and ToArray(itemType) turns it
                    // into an array of the element type that the member can hold.
                    setValue(instance, CreateArray(itemType, value, types).ToArray(itemType));
                }
                else if (typeof(IList).IsAssignableFrom(type))
                {
                    var list = (IList)getValue(instance);

                    // The element type comes from the list's Add parameter and is used to build
                    // each item.
                    var args = type.GetMethod("Add").GetParameters().Select(x => x.ParameterType).ToArray();
                    list.Clear();

                    foreach (var item in CreateArray(args[0], value, types))
                        list.Add(item);
                }
            }
            else
            {
                // CreateObject can return several objects when several "@" entries are given; only
                // the first one is assigned.
                setValue(instance, First(CreateObject(type, value, types)));
            }
        }

        /// <summary>
        /// Builds each array element with CreateObject. An element holding several "@" entries adds
        /// all of them, so the result can be longer than the JSON array.
        /// </summary>
        private static ArrayList CreateArray(Type type, JToken value, Type[] types)
        {
            var col = new ArrayList();
            foreach (var item in value)
                foreach (var child in CreateObject(type, item, types))
                    col.Add(child);

            return col;
        }

        /// <summary>
        /// Each element is read as a dictionary whose keys are converted to keyType and whose
        /// values stay tokens. Each value is then built by CreateObject and boxed into a
        /// KeyValuePair of keyType and valueType. Example: [{"a":1,"b":2},{"c":3}] yields three
        /// pairs.
        /// </summary>
        private static ArrayList CreateDictionary(Type keyType, Type valueType, JToken value, Type[] types)
        {
            var type = typeof(IDictionary<,>).MakeGenericType(keyType, typeof(JToken));
            var dictType = typeof(KeyValuePair<,>).MakeGenericType(keyType, valueType);
            var col = new ArrayList();

            foreach (JToken item in value)
                foreach (dynamic i in (IEnumerable)item.ToObject(type))
                    col.Add(Activator.CreateInstance(dictType, i.Key, First(CreateObject(valueType, i.Value, types))));

            return col;
        }

        /// <summary>
        /// Builds objects of type from a token. A JSON object whose first property name starts with
        /// "@" is read as one or more object specs; anything else, ordinary objects included, goes
        /// to Json.NET's ToObject and yields one value.
        /// </summary>
        private static IEnumerable CreateObject(Type type, JToken value, Type[] types)
        {
            // {}, {...}
            if (value.Type == JTokenType.Object)
            {
                string name = (value.First as JProperty)?.Name;

                //  {
                //      "@": ...   // default constructor provides object
                //      "": {
                //          "...": ...
                //          "@new": {
                //              "...": ...
                //          }
                //      }
                //  }
                if (name?.StartsWith("@") ?? false)
                {
                    // From here value steps through the consecutive "@" properties, producing one
                    // object per known type.
                    value = value.First;

                    var ret = new ArrayList();

                    do
                    {
                        name = name.Substring(1);
                        // The text after "@" names the concrete type by exact full name among the
                        // known types, and "@" alone uses the declared type; an unknown name
                        // yields no object for that property.
                        var ofType = string.IsNullOrEmpty(name) ? type : types.FirstOrDefault(x => string.Equals(x.FullName, name, StringComparison.InvariantCulture));
                        if (ofType != null)
                        {
                            object instance = null;
                            if (value.First.Type == JTokenType.Object)
                            {
                                // The value is flattened relative to this property: an empty key
                                // holding a property named @new gives constructor arguments, and
                                // every other key sets a member on the new object.
                                var config = FlattenConfig(value.Path.Length, value.First);
                                foreach (var item in config)
                                {
                                    if (string.IsNullOrEmpty(item.Key))
                                    {
                                        // @new only counts while nothing has been created; if a
                                        // member key is handled first, the parameterless
                                        // constructor has already run and @new is ignored.
                                        if (string.Equals((item.Value as JProperty)?.Name, "@new", StringComparison.InvariantCultureIgnoreCase) && instance == null)
                                            instance = CreateInstance(ofType, item.Value.First, types);
                                    }
                                    else
                                    {
                                        if (instance == null)
                                            instance = Activator.CreateInstance(ofType);

                                        try
                                        {
                                            // Errors on one member are swallowed so the remaining
                                            // members are still set.
                                            ApplyValue(ofType, instance, item.Key.Split('.'), item.Value, types);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                            else
                                instance = CreateInstance(ofType, value.First, types);

                            // When no constructor matched or the value was unsupported, the
                            // parameterless constructor is used.
                            ret.Add(instance ?? Activator.CreateInstance(ofType));
                        }

                        // The loop stops at the first following property without "@", or at the
                        // end, where Next is null.
                        value = value.Next;
                    } while ((name = (value as JProperty)?.Name)?.StartsWith("@") ?? false);

                    return ret;
                }
            }

            // "string", 123, true, ...
            return new object[] { value.ToObject(type) };
        }

        /// <summary>
        /// Returns the first item, or throws when there is none, for example when every "@" name
        /// given to CreateObject was unknown.
        /// </summary>
        private static object First(IEnumerable array)
        {
            foreach (var item in array)
                return item;

            throw new Exception("Collection contains no elemens.");
        }

        /// <summary>
        /// Picks a public constructor for positional arguments from those with as many parameters
        /// as tokens; a single candidate is returned without checking types. Several are ranked by
        /// CompareTypeWithToken on the first parameter, then the second and so on, lowest first.
        /// Example: for [5], the constructors (int), (long) and (string) score 0, 1 and 999, so
        /// (int) wins.
        /// </summary>
        private static ConstructorInfo GetConstructorInfo(Type type, JToken[] values)
        {
            var constructors = type.GetConstructors().Where(x => x.GetParameters().Length == values.Length).ToArray();
            if (constructors.Length == 0)
                return null;

            if (constructors.Length == 1)
                return constructors[0];

            var ordered = constructors.OrderBy(x => CompareTypeWithToken(x.GetParameters()[0].ParameterType, values[0].Type));
            for (int i = 1; i < values.Length; ++i)
            {
                // The index is copied because ThenBy runs its lambda lazily at First(), when the
                // shared loop variable would already equal values.Length.
                int index = i;
                ordered = ordered.ThenBy(x => CompareTypeWithToken(x.GetParameters()[index].ParameterType, values[index].Type));
            }

            return ordered.First();
        }

        /// <summary>
        /// Scores how well a parameter type fits a token type, with 0 as the best fit; the order
        /// inside each case ranks the related types.
        /// </summary>
        private static int CompareTypeWithToken(Type type, JTokenType tokenType)
        {
            switch (tokenType)
            {
                case JTokenType.Object: if (type.IsClass) return (0); break;
                case JTokenType.Array: if (type.IsArray) return (0); break;
                case JTokenType.Integer:
                    if (type == typeof(int)) return 0;
                    if (type == typeof(long)) return 1;
                    if (type == typeof(short)) return 2;
                    if (type == typeof(uint)) return 3;
                    if (type == typeof(ulong)) return 4;
                    if (type == typeof(ushort)) return 5;
                    if (type == typeof(byte)) return 6;
                    if (type == typeof(sbyte)) return 7;
                    break;
                case JTokenType.Float:
                    if (type == typeof(float)) return 0;
                    if (type == typeof(double)) return 1;
                    if (type == typeof(decimal)) return 2;
                    break;
                case JTokenType.String: if (type == typeof(string)) return 0; break;
                case JTokenType.Boolean: if (type == typeof(bool)) return 0; break;
                case JTokenType.Null: if (!type.IsValueType) return 0; break;
                case JTokenType.Date:
                    if (type == typeof(DateTime)) return 0;
                    if (type == typeof(TimeSpan)) return 1;
                    break;
                case JTokenType.Bytes:
                    if (type == typeof(byte[])) return 0;
                    break;
                case JTokenType.Guid:
                    if (type == typeof(Guid)) return 0;
                    if (type == typeof(string)) return 1;
                    break;
                case JTokenType.Uri:
                    if (type == typeof(Uri)) return 0;
                    if (type == typeof(string)) return 1;
                    break;
                case JTokenType.TimeSpan:
                    if (type == typeof(TimeSpan)) return 0;
                    if (type == typeof(DateTime)) return 1;
                    break;
            }

            // 999 ranks a non-matching parameter after every match, but its constructor can still
            // win when nothing fits better.
            return 999;
        }

        /// <summary>
        /// Returns the first public constructor whose parameter types equal types exactly and in
        /// order; a null entry from an unknown type name never matches.
        /// </summary>
        private static ConstructorInfo GetConstructorInfo(Type type, Type[] types)
        {
            foreach (var constructor in type.GetConstructors())
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.Length == types.Length)
                {
                    bool match = true;
                    for (int i = 0; i < parameters.Length; ++i)
                    {
                        if (parameters[i].ParameterType != types[i])
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                        return constructor;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a type name to a Type: common C# and System aliases ignoring case, otherwise an
        /// exact case-sensitive full-name match among the known types, or null.
        /// </summary>
        private static Type GetTypeByName(string name, Type[] types)
        {
            switch (name?.ToLowerInvariant())
            {
                case "string":
                case "system.string":
                    return typeof(string);

                case "bool":
                case "boolean":
                case "system.boolean":
                    return typeof(bool);

                case "byte":
                case "system.byte":
                    return typeof(byte);

                case "sbyte":
                case "system.sbyte":
                    return typeof(sbyte);

                case "char":
                case "system.char":
                    return typeof(char);

                case "short":
                case "int16":
                case "system.int16":
                    return typeof(short);

                case "ushort":
                case "uint16":
                case "system.uint16":
                    return typeof(ushort);

                case "int":
                case "int32":
                case "system.int32":
                    return typeof(int);

                case "uint":
                case "uint32":
                case "system.uint32":
                    return typeof(uint);

                case "float":
                case "single":
                case "system.single":
                    return typeof(float);

                case "long":
                case "int64":
                case "system.int64":
                    return typeof(long);

                case "ulong":
                case "uint64":
                case "system.uint64":
                    return typeof(ulong);

                case "double":
                case "system.double":
                    return typeof(double);

                case "decimal":
                case "system.decimal":
                    return typeof(decimal);

                default:
                    return types.FirstOrDefault(x => string.Equals(x.FullName, name, StringComparison.InvariantCulture));
            }
        }

        /// <summary>
        /// Builds type from the constructor arguments in item and returns null when no constructor
        /// fits. An array gives positional arguments. An object gives one argument per property,
        /// named by parameter type: {"string":"x","int":3} selects a (string, int) constructor. Any
        /// other token is the single argument.
        /// </summary>
        private static object CreateInstance(Type type, JToken item, Type[] types)
        {
            if (UNSUPPORTED.Contains(item.Type))
                return null;

            ConstructorInfo constructor;
            JToken[] parameters;
            if (item.Type == JTokenType.Array)
            {
                parameters = item.ToArray();
                constructor = GetConstructorInfo(type, parameters);
            }
            else if (item.Type == JTokenType.Object)
            {
                // Keys and values come from the same dictionary, so each type name stays paired
                // with its argument.
                var dict = item.ToObject<IDictionary<string, JToken>>();
                parameters = dict.Values.ToArray();
                constructor = GetConstructorInfo(type, dict.Keys.Select(x => GetTypeByName(x, types)).ToArray());
            }
            else
            {
                parameters = new JToken[] { item };
                constructor = GetConstructorInfo(type, parameters);
            }

            if (constructor == null)
                return null;

            // Each argument is built for its parameter type through CreateObject, so arguments can
            // themselves use "@" specs.
            return constructor.Invoke(constructor.GetParameters().Select((x, y) => First(CreateObject(x.ParameterType, parameters[y], types))).ToArray());
        }
    }
}
