/*
 * Gives each .NET type, and each stored text identifier of a type, an integer index and caches
 * reflection data for it, so that stored data can name types by identifier and version. GetIndex
 * creates a TypeInfoCache at the next free position of sInfoCache and files it in the identifier,
 * type and Guid maps; the index-based getters then read sInfoCache by that index.
 * GenerateIdentifier builds identifiers from types, and ParseIdentifier resolves them back through
 * a lazily built assembly-name cache. Property and attribute data is cached per type version: the
 * loaded version is filled by reflection on demand, other versions only through SetAttributes,
 * SetPropertyTypeInfo and SetPropertyInfoComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elravo.Utils.StaticUtils;
using Elravo.Utils.Manifests;


namespace QuataTro.StaticUtils
{
    /// <summary>
    /// Static registry: every member shares the collections below. Entries are only ever added,
    /// never removed, so an index handed out stays valid for the rest of the process.
    /// </summary>
    public static class TypeInfoManager
    {
        #region members

        /// <summary>
        /// TypeInfo objects handed out by the GetTypeInfo overloads, one dictionary per lookup key.
        /// All three are filled together when a new TypeInfo is created, except that the by-type
        /// map is skipped when the TypeInfo has no .NET type.
        /// </summary>
        private static readonly Dictionary<Type, TypeInfo> sTypeInfoByType = new Dictionary<Type, TypeInfo>();
        private static readonly Dictionary<int, TypeInfo> sTypeInfoByIndex = new Dictionary<int, TypeInfo>();
        private static readonly Dictionary<string, TypeInfo> sTypeInfoByIdentifier = new Dictionary<string, TypeInfo>();

        /// <summary>
        /// Lookups into the entries of sInfoCache: by identifier (including previous identifiers of
        /// a type), by resolved .NET type, and by the Guid from a TypeIdAttribute. Entries whose Id
        /// is Guid.Empty are never placed in sIdCacheMap.
        /// </summary>
        private static readonly Dictionary<string, TypeInfoCache> sIdentifierCacheMap = new Dictionary<string, TypeInfoCache>();
        private static readonly Dictionary<Type, TypeInfoCache> sDotNetTypeCacheMap = new Dictionary<Type, TypeInfoCache>();
        private static readonly Dictionary<Guid, TypeInfoCache> sIdCacheMap = new Dictionary<Guid, TypeInfoCache>();
        /// <summary>
        /// Master list of caches. The position of each entry equals its Index, because GetIndex
        /// creates every entry with Index = sInfoCache.Count just before adding it. Every
        /// index-based accessor reads this list directly, so an index that GetIndex never produced
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static readonly List<TypeInfoCache> sInfoCache = new List<TypeInfoCache>();
        /// <summary>
        /// Maps simple assembly names to loaded assemblies for ParseIdentifier. It stays null until
        /// the first parse or an explicit RebuildAssemblyCache call, and it is not refreshed on its
        /// own, so assemblies loaded later are found only after RebuildAssemblyCache runs again.
        /// </summary>
        private static Dictionary<string, Assembly> sAssemblyCache = null;

        #endregion

        #region types

        /// <summary>
        /// Thrown by the property lookups when the resolved type has no property of the requested
        /// name; the TryGetPropertyAttributes methods catch only this exception.
        /// </summary>
        public class PropertyDoesNotExistException : Exception
        {
            /// <summary>
            /// Example: identifier '0:A:N::T' and property 'X' give the message 'Class 0:A:N::T
            /// does not have property X!'.
            /// </summary>
            public PropertyDoesNotExistException(string aClassIdentifier, string aPropertyName) :
                base(String.Format("Class {0} does not have property {1}!", aClassIdentifier, aPropertyName))
            {
            }
        }

        /// <summary>
        /// Describes one property of a type at one version. It is built either from reflection for
        /// the loaded version or from stored names for another version; in the second case
        /// DotNetInfo stays null.
        /// </summary>
        internal class TypeInfoPropertyInfo
        {
            /// <summary>
            /// Resolving the property type through GetTypeInfo registers that type as well, so
            /// reading the properties of one type also registers the types of all of them.
            /// TypeVersion records the version the property type has now. Attributes include
            /// inherited ones because GetCustomAttributes is called with true.
            /// </summary>
            public TypeInfoPropertyInfo(PropertyInfo aDotNetPropInfo)
            {
                DotNetInfo = aDotNetPropInfo;
                Name = DotNetInfo.Name;
                TypeInfo = GetTypeInfo(DotNetInfo.PropertyType);
                TypeVersion = TypeInfo.LoadedVersion;
                Attributes =
                    new List<Attribute>(
                        aDotNetPropInfo.GetCustomAttributes(true).ToList().ConvertAll(aObj => (Attribute)aObj));
            }

            /// <summary>
            /// Used by SetPropertyTypeInfo for versions other than the loaded one. The property
            /// type is resolved from its identifier, and DotNetInfo is left null, so
            /// GetPropertyInfo and GetPropertyInfos give null entries for such versions.
            /// </summary>
            public TypeInfoPropertyInfo(string aPropertyName, string aTypeIdentifier, int aTypeVersion, List<Attribute> aAttributes)
            {
                Name = aPropertyName;
                TypeInfo = GetTypeInfo(aTypeIdentifier);
                TypeVersion = aTypeVersion;
                Attributes = aAttributes;
            }

            public PropertyInfo DotNetInfo { get; private set; }
            public String Name { get; private set; }
            public TypeInfo TypeInfo { get; private set; }
            public int TypeVersion { get; private set; }
            public List<Attribute> Attributes { get; private set; }
        }

        /// <summary>
        /// Property infos of one type version, keyed by property name. IsComplete marks that Infos
        /// holds every property; until then it may hold only the properties looked up one at a
        /// time.
        /// </summary>
        internal class TypeInfoPropertyInfoCache
        {
            public TypeInfoPropertyInfoCache()
            {
                Infos = new Dictionary<string, TypeInfoPropertyInfo>();
                IsComplete = false;
            }

            public Dictionary<string, TypeInfoPropertyInfo> Infos { get; private set; }
            public Boolean IsComplete { get; set; }
        }

        /// <summary>
        /// Per-type record behind one index: the resolved type if there is one, its identifier, its
        /// current version, and caches keyed either by version or by the index of another type,
        /// filled on demand.
        /// </summary>
        internal class TypeInfoCache
        {
            /// <summary>
            /// Registers a type known at runtime. The identifier is generated from the type, and
            /// the version comes from its VersionAttribute, defaulting to 1 when the attribute is
            /// absent.
            /// </summary>
            public TypeInfoCache(Type aDotNetType, int aIndex)
                : this(aIndex)
            {
                DotNetType = aDotNetType;
                Identifier = GenerateIdentifier(aDotNetType);
                var versionAttr =
                    aDotNetType.GetCustomAttributes(typeof(VersionAttribute), false).FirstOrDefault() as VersionAttribute;
                // VersionAttribute is read without inheritance, so a derived type without its own
                // attribute is at version 1.
                LoadedVersion = versionAttr != null ? versionAttr.Version : 1;
            }

            /// <summary>
            /// Registers a type from a stored identifier. If the identifier resolves, Identifier is
            /// replaced by the one generated from the resolved type, which can differ from the
            /// argument, while GetIndex still files the entry under the argument. If it does not
            /// resolve, DotNetType stays null, the argument is kept and LoadedVersion keeps its
            /// default of 0.
            /// </summary>
            public TypeInfoCache(string aIdentifier, int aIndex)
                : this(aIndex)
            {
                Identifier = aIdentifier;
                DotNetType = ParseIdentifier(aIdentifier);
                if (DotNetType != null)
                {
                    Identifier = GenerateIdentifier(DotNetType);
                    var versionAttr =
                        DotNetType.GetCustomAttributes(typeof(VersionAttribute), false).FirstOrDefault() as VersionAttribute;
                    LoadedVersion = versionAttr != null ? versionAttr.Version : 1;
                }
            }

            #region properties
            public int Index { get; private set; }
            public Type DotNetType { get; private set; }
            public int LoadedVersion { get; private set; }
            public String Identifier { get; private set; } // every .net type is encoded to string identifier: id:assemblyname:namespace:nestingclass:class[args...]

            /// <summary>
            /// Recomputed from the first field of Identifier on every access.
            /// </summary>
            public Guid Id
            {
                get
                {
                    return GetId(Identifier);
                }
            }

            /// <summary>
            /// Reads only the text before the first ':'. '0' means no TypeIdAttribute and gives
            /// Guid.Empty; any other text goes to the Guid constructor, which throws
            /// FormatException if it is not Guid text. Example: '0:A:N::T' gives Guid.Empty.
            /// </summary>
            public static Guid GetId(string aIdentifier)
            {
                string[] components = aIdentifier.Split(cSeparator);
                var identifier = components[0];

                return (identifier == cEmptyGuidStr)
                           ? Guid.Empty
                           : new Guid(identifier);
            }

            /// <summary>
            /// Fields 1 to 3 sit at fixed positions because the generic-argument list, the only
            /// part that holds further ':' characters, comes after the fourth separator.
            /// </summary>
            public String Assembly
            {
                get
                {
                    var identifier = Identifier;
                    var components = identifier.Split(cSeparator);
                    return components[1];
                }
            }

            public String Namespace
            {
                get
                {
                    var identifier = Identifier;
                    var components = identifier.Split(cSeparator);
                    return components[2];
                }
            }

            public String NestingClass
            {
                get
                {
                    var identifier = Identifier;
                    var components = identifier.Split(cSeparator);
                    return components[3];
                }
            }

            /// <summary>
            /// Rejoins everything after the fourth separator, because generic arguments are
            /// themselves full identifiers containing ':'. Example: '0:A:N::G`1[0:B:M::T,0]' splits
            /// into nine parts, and parts 4 to 8 are joined back into 'G`1[0:B:M::T,0]'.
            /// </summary>
            public String Class
            {
                get
                {
                    var identifier = Identifier;
                    var components = identifier.Split(cSeparator);
                    var result = String.Empty;

                    for (var i = 4; i < components.Length; ++i)
                    {
                        if (i > 4)
                        {
                            result += cSeparator;
                        }

                        result += components[i];
                    }

                    return result;
                }
            }

            /// <summary>
            /// True when the identifier contains '['; GenerateIdentifier writes one around the list
            /// of generic arguments.
            /// </summary>
            public Boolean IsGeneric
            {
                get
                {
                    var identifier = Identifier;
                    return identifier.Contains('[');
                }
            }

            /// <summary>
            /// Builds a new list on each access, and every argument type is registered through
            /// GetTypeInfo on the way.
            /// </summary>
            public List<TypeInfo> GenericArguments
            {
                get
                {
                    var identifier = Class;
                    var openBracketPos = identifier.IndexOf('[');
                    var closeBracketPos = identifier.LastIndexOf(']');
                    var result = new List<TypeInfo>();

                    if (openBracketPos >= 0 && closeBracketPos >= 0)
                    {
                        // Example: Class 'G`1[0:B:M::T,0]' has '[' at 3 and length 15, so the
                        // substring from 4 of length 15 - 3 - 2 = 10 is '0:B:M::T,0'. The length
                        // arithmetic assumes the closing bracket is the last character.
                        var genericTypes = identifier.Substring(openBracketPos + 1, identifier.Length - openBracketPos - 2);
                        // Only splits on ",0", so this decodes the arguments of a top-level
                        // identifier. Each piece is encoded at level 1, so it is resolved at that
                        // level; one that does not resolve is handed back to GetTypeInfo as it is.
                        var components = genericTypes.Split(new String[] { String.Format("{0}{1}", cArgsSeparator, 0) }, StringSplitOptions.None);
                        foreach (var component in components)
                        {
                            if (component.Length > 0)
                            {
                                var argumentType = ParseIdentifier(component, 1);
                                result.Add(argumentType != null ? GetTypeInfo(argumentType) : GetTypeInfo(component));
                            }
                        }
                    }

                    return result;
                }
            }
            #endregion

            /// <summary>
            /// Attribute lists per type version. GetAttributes fills the loaded version by
            /// reflection; SetAttributes fills the others.
            /// </summary>
            public Dictionary<int, List<Attribute>> AttributesCaches { get; private set; }

            /// <summary>
            /// Results of IsAssignableFrom, keyed by the Index of the other type.
            /// </summary>
            public Dictionary<int, Boolean> AssignableFromCache { get; private set; }

            #region constants
            const char cNamespacesSeparator = '.';
            const char cSeparator = ':';
            const char cNestedClassSeparator = '+';
            const char cArgsSeparator = ',';
            const char cArgsBracketOpen = '[';
            const char cArgsBracketClose = ']';
            /// <summary>
            /// Written in place of a Guid when a type has no TypeIdAttribute; GetId maps it back to
            /// Guid.Empty.
            /// </summary>
            const String cEmptyGuidStr = "0";

            #endregion

            /// <summary>
            /// Shared setup for both other constructors: it creates the per-version and per-type
            /// caches empty and fixes Index.
            /// </summary>
            TypeInfoCache(int aIndex)
            {
                PropertyInfoCaches = new Dictionary<int, TypeInfoPropertyInfoCache>();
                AttributesCaches = new Dictionary<int, List<Attribute>>();
                AssignableFromCache = new Dictionary<int, bool>();
                Index = aIndex;
            }

            /// <summary>
            /// Property info caches per type version, created on demand by
            /// ProvidePropertyInfoCache.
            /// </summary>
            private Dictionary<int, TypeInfoPropertyInfoCache> PropertyInfoCaches { get; set; }

            #region static methods
            /// <summary>
            /// Reads only a TypeIdAttribute declared on the type itself, since inherit is false.
            /// With none, the identifier starts with '0'.
            /// </summary>
            static Guid GetId(Type aType)
            {
                var attributes = aType.GetCustomAttributes(typeof(TypeIdAttribute), false);
                return attributes.Length > 0 ? ((TypeIdAttribute)attributes.First()).Id : Guid.Empty;
            }

            /// <summary>
            /// Collects the Identifier of every PreviousIdentifierAttribute declared directly on
            /// the type. GetIndex(Type) files the new cache under each of these that is not already
            /// taken.
            /// </summary>
            static public List<String> GetPreviousIdentifiers(Type aType)
            {
                return (aType
                            .GetCustomAttributes(typeof (PreviousIdentifierAttribute), false)
                            .OfType<PreviousIdentifierAttribute>()
                            .Select(attr => attr.Identifier))
                            .ToList();
            }

            static String GenerateIdentifier(Type aArg)
            {
                return GenerateIdentifier(aArg, 0);
            }

            /// <summary>
            /// Builds 'id:assembly:namespace:nesting:name[args]'. Each generic argument is encoded
            /// one level deeper and followed by ',' and the current level, so that ParseIdentifier
            /// can split the list of level n on ',n'. Example: G&lt;T&gt; at level 0, with no
            /// TypeIds, gives '0:A:N::G`1[0:B:M::T,0]'.
            /// </summary>
            static String GenerateIdentifier(Type aArg, int aLevel)
            {
                string strName = aArg.Name;
                var typeId = GetId(aArg);
                var idStr = (typeId == Guid.Empty) ? cEmptyGuidStr : typeId.ToString();
                string strNestingClass = String.Empty;

                string fullName = aArg.FullName;

                // A nesting class is taken only when a '+' comes before any '[', because a '+'
                // inside the brackets of FullName belongs to a generic argument. Example:
                // 'My.Ns.Outer+Inner' gives 'Outer' once the text up to the last '.' is dropped.
                // With deeper nesting, the outermost class is the one kept.
                int nestingPos = fullName.IndexOf(cNestedClassSeparator);
                int openBracketPos = fullName.IndexOf(cArgsBracketOpen);

                if (nestingPos != -1 && (openBracketPos == -1 || nestingPos < openBracketPos))
                {
                    // nested class!
                    strNestingClass = aArg.FullName.Substring(0, nestingPos);
                    int lastNSSeparatorPos = strNestingClass.LastIndexOf(cNamespacesSeparator);
                    strNestingClass = strNestingClass.Substring(lastNSSeparatorPos + 1, strNestingClass.Length - lastNSSeparatorPos - 1);
                }
                // GetGenericArguments returns an empty array for a non-generic type, so no
                // brackets are written for it.
                Type[] lst = aArg.GetGenericArguments();
                if (lst.Length > 0)
                {
                    strName += cArgsBracketOpen;
                    foreach (Type i in lst)
                        strName += GenerateIdentifier(i, aLevel + 1) + String.Format("{0}{1}", cArgsSeparator, aLevel);
                    strName += cArgsBracketClose;
                }



                // The separator, argument 4, is placed between the five fields. aArg.Namespace is
                // null for a type without a namespace, and String.Format writes null as an empty
                // field.
                return String.Format("{0}{4}{1}{4}{2}{4}{3}{4}{5}", idStr, aArg.Assembly.GetName().Name, aArg.Namespace, strNestingClass, cSeparator, strName);
            }

            /// <summary>
            /// Top-level entry point: the arguments of a top-level identifier are separated by
            /// ',0'.
            /// </summary>
            static Type ParseIdentifier(String aName)
            {
                return ParseIdentifier(aName, 0);
            }

            /// <summary>
            /// Reverses GenerateIdentifier: it peels off four ':'-separated fields and treats the
            /// rest as the class name with an optional bracketed argument list. It returns null
            /// when the assembly is not in sAssemblyCache, when the type is not found in it, or
            /// when any generic argument does not resolve.
            /// </summary>
            static Type ParseIdentifier(String aName, int aLevel)
            {
                var name = aName;

                // Built lazily on first use; see sAssemblyCache.
                if (sAssemblyCache == null)
                {
                    RebuildAssemblyCache();
                }

                // parse id
                int sepPos = name.IndexOf(cSeparator);
                // IndexOf returns -1 when no ':' is left, and Substring(0, -1) then throws
                // ArgumentOutOfRangeException. An identifier with fewer than four separators
                // therefore throws here or at a later field rather than returning null.
                string idStr = name.Substring(0, sepPos);
                name = name.Substring(sepPos + 1, name.Length - sepPos - 1);
                // A first field other than '0' has to be Guid text; otherwise the Guid constructor
                // throws FormatException.
                Guid typeId = (idStr == cEmptyGuidStr) ? Guid.Empty : new Guid(idStr);

                // parse assembly name
                sepPos = name.IndexOf(cSeparator);
                string assemblyName = name.Substring(0, sepPos);
                name = name.Substring(sepPos + 1, name.Length - sepPos - 1);

                // parse namespace
                sepPos = name.IndexOf(cSeparator);
                string namespaceName = name.Substring(0, sepPos);
                name = name.Substring(sepPos + 1, name.Length - sepPos - 1);

                // parse nesting class
                sepPos = name.IndexOf(cSeparator);
                string nestingClassName = name.Substring(0, sepPos);
                name = name.Substring(sepPos + 1, name.Length - sepPos - 1);

                // parse class name with possible args
                int openBracketPos = name.IndexOf(cArgsBracketOpen);
                // LastIndexOf finds the bracket that closes this level's list, since the lists of
                // nested arguments close inside it.
                int closeBracketPos = name.LastIndexOf(cArgsBracketClose);

                Assembly assembly;
                // The assembly is checked before any argument is parsed, so an unknown assembly
                // returns null without recursing.
                if (!sAssemblyCache.TryGetValue(assemblyName, out assembly))
                {
                    return null;
                }

                List<Type> args = new List<Type>();
                if (openBracketPos >= 0 && closeBracketPos >= 0)
                {
                    // Example at level 0: 'G`1[0:B:M::T,0]' gives '0:B:M::T,0', which is split on
                    // ',0' into '0:B:M::T' and an empty trailing piece that is skipped. The
                    // argument is parsed at level 1, so its own list would be split on ',1'.
                    string szClassArgs = name.Substring(openBracketPos + 1, name.Length - openBracketPos - 2);
                    String[] classArgs = szClassArgs.Split(new String[] { String.Format("{0}{1}", cArgsSeparator, aLevel) }, StringSplitOptions.None);
                    foreach (string arg in classArgs)
                    {
                        if (arg.Length > 0)
                        {
                            args.Add(ParseIdentifier(arg, aLevel + 1));
                        }
                    }
                    // The backtick arity stays in the name, for example 'G`1', which is the form
                    // reflection uses for generic definitions.
                    name = name.Substring(0, openBracketPos);
                }
                // Rebuilds the reflection full name: 'N.T' for a top-level type, or 'N.Outer+T'
                // for a nested one. An empty nesting field selects the first form.
                String fullName = (String.IsNullOrEmpty(nestingClassName))
                                      ? String.Format("{0}{2}{1}", namespaceName, name, cNamespacesSeparator)
                                      : String.Format("{0}{3}{1}{4}{2}", namespaceName, nestingClassName, name, cNamespacesSeparator, cNestedClassSeparator);
                // Assembly.GetType(string) returns null rather than throwing when the name is not
                // found.
                Type cls = assembly.GetType(fullName);
                if (cls == null)
                {
                    // the class is not available within loaded assembly, but calling 
                    // code expects that it is!
                    ApplicationManifest.GetLogger().Attention(
                        "Type '{0}' not longer present in assembly '{1}'", name, assembly.FullName);
                    return null;
                }
                // The arguments were parsed before the class lookup, so a missing class is logged
                // whatever the state of its arguments. Any unresolved argument leaves the whole
                // type unresolved.
                if (args.Any(a => a == null))
                    return null;
                // MakeGenericType closes the generic definition over the parsed arguments; it
                // throws ArgumentException if their count or constraints do not fit the
                // definition.
                if (args.Count > 0)
                    cls = cls.MakeGenericType(args.ToArray());
                return cls;
            }

            #endregion

            /// <summary>
            /// Returns the cache for a version, creating and storing an empty, incomplete one on
            /// first request, so repeated calls for one version share one object.
            /// </summary>
            internal TypeInfoPropertyInfoCache ProvidePropertyInfoCache(int aVersion)
            {
                TypeInfoPropertyInfoCache propInfoCache;
                if (!PropertyInfoCaches.TryGetValue(aVersion, out propInfoCache))
                {
                    propInfoCache = new TypeInfoPropertyInfoCache();
                    PropertyInfoCaches[aVersion] = propInfoCache;
                }
                return propInfoCache;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Direct access by index; throws ArgumentOutOfRangeException for an index not yet handed
        /// out.
        /// </summary>
        static internal TypeInfoCache GetTypeInfoCache(int aIndex)
        {
            return sInfoCache[aIndex];
        }

        /// <summary>
        /// Maps each assembly of the current AppDomain by simple name. The entry assembly and the
        /// assembly of the method that called this one are added if the domain list lacked them.
        /// GetEntryAssembly can return null, which is why both additions check for null.
        /// </summary>
        static public void RebuildAssemblyCache()
        {
            sAssemblyCache = new Dictionary<string, Assembly>();

            bool hasEntryAssembly = false;
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            bool hasCallingAssembly = false;
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            List<Assembly> assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());

            foreach (var assembly in assemblies)
            {
                if (assembly == entryAssembly)
                {
                    hasEntryAssembly = true;
                }

                if (assembly == callingAssembly)
                {
                    hasCallingAssembly = true;
                }

                // Keyed by simple name only, so when two loaded assemblies share a name, the one
                // enumerated later replaces the earlier one.
                sAssemblyCache[assembly.GetName().Name] = assembly;
            }

            if (!hasEntryAssembly && entryAssembly != null)
            {
                sAssemblyCache[entryAssembly.GetName().Name] = entryAssembly;
            }

            if (!hasCallingAssembly && callingAssembly != null)
            {
                sAssemblyCache[callingAssembly.GetName().Name] = callingAssembly;
            }
        }

        /// <summary>
        /// Passes every type that ReflectUtils.FindTypesWithAttribute returns for TypeIdAttribute
        /// through GetTypeInfo(Type), so each one has a cached TypeInfo before any stored
        /// identifier is looked up.
        /// </summary>
        static public void CollectTypes()
        {
            var result = ReflectUtils.FindTypesWithAttribute(typeof(TypeIdAttribute));

            foreach (var staticPropsType in result)
            {
                GetTypeInfo(staticPropsType);
            }
        }

        /// <summary>
        /// Checks only the upper bound against the number of registered caches; registered indexes
        /// run from 0 to Count - 1.
        /// </summary>
        static public bool ContainsIndex(int aIndex)
        {
            return aIndex < sInfoCache.Count;
        }

        /// <summary>
        /// Returns the existing index of a type, or registers the type at the next free position.
        /// Example: with three entries registered, a new type gets index 3. It is then filed in
        /// sInfoCache, the identifier map, the type map and, if it carries a TypeIdAttribute, the
        /// Guid map.
        /// </summary>
        static public int GetIndex(Type aDotNetType)
        {
            int result;
            TypeInfoCache cache;
            if (sDotNetTypeCacheMap.TryGetValue(aDotNetType, out cache))
            {
                result = cache.Index;
            }
            else
            {
                result = sInfoCache.Count;
                var nextCache = new TypeInfoCache(aDotNetType, result);
                sInfoCache.Add(nextCache);
                sIdentifierCacheMap[nextCache.Identifier] = nextCache;
                sDotNetTypeCacheMap[aDotNetType] = nextCache;
                // A type without a TypeIdAttribute has Guid.Empty and can be found only by type or
                // by identifier.
                if (nextCache.Id != Guid.Empty)
                {
                    sIdCacheMap[nextCache.Id] = nextCache;
                }

                // ...and register previous identifiers so we can deserialize legacy data
                foreach (var previousIdentifier in TypeInfoCache.GetPreviousIdentifiers(aDotNetType))
                    if (!sIdentifierCacheMap.ContainsKey(previousIdentifier))
                        sIdentifierCacheMap[previousIdentifier] = nextCache;
            }
            return result;
        }

        /// <summary>
        /// Resolution order: first the Guid in the identifier's first field, which matches a
        /// registered type whatever the other fields say; then the exact identifier, which also
        /// covers registered previous identifiers; only then a new cache. Example: '0:A:N::T'
        /// carries Guid.Empty, so it skips the Guid map and is looked up as text.
        /// </summary>
        static public int GetIndex(string aIdentifier)
        {
            int result;
            Guid id = TypeInfoCache.GetId(aIdentifier);
            TypeInfoCache cache;
            if (id != Guid.Empty && sIdCacheMap.TryGetValue(id, out cache))
            {
                result = cache.Index;
            }
            else if (sIdentifierCacheMap.TryGetValue(aIdentifier, out cache))
            {
                result = cache.Index;
            }
            else
            {
                result = sInfoCache.Count;
                // The new entry is filed under the identifier as given, while its own Identifier
                // may be the regenerated one. An entry that does not resolve is kept too, with a
                // null DotNetType, so the stored identifier still gets an index.
                var nextCache = new TypeInfoCache(aIdentifier, result);
                sInfoCache.Add(nextCache);
                sIdentifierCacheMap[aIdentifier] = nextCache;
                if (nextCache.DotNetType != null)
                {
                    sDotNetTypeCacheMap[nextCache.DotNetType] = nextCache;
                }
                // Id comes from the entry's own Identifier, so for a resolved type it is the Guid
                // of that type's current TypeIdAttribute.
                if (nextCache.Id != Guid.Empty)
                {
                    sIdCacheMap[nextCache.Id] = nextCache;
                }
            }
            return result;
        }

        /// <summary>
        /// Finds only types already registered through the other GetIndex overloads; returns -1
        /// instead of creating anything.
        /// </summary>
        static public int GetIndex(Guid aId)
        {
            TypeInfoCache cache;
            if (sIdCacheMap.TryGetValue(aId, out cache))
            {
                return cache.Index;
            }
            return -1;
        }

        /// <summary>
        /// The getters below come in pairs: one reads sInfoCache by index and throws
        /// ArgumentOutOfRangeException for an unknown index, the other reads a TypeInfoCache
        /// directly. The values taken from the identifier are recomputed from the string on every
        /// call.
        /// </summary>
        static public string GetIdentifier(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.Identifier;
        }

        static internal string GetIdentifier(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.Identifier;
        }

        /// <summary>
        /// The version from VersionAttribute, 1 when the attribute is absent, or 0 for an entry
        /// whose identifier did not resolve.
        /// </summary>
        static public int GetLoadedVersion(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.LoadedVersion;
        }

        static internal int GetLoadedVersion(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.LoadedVersion;
        }

        static public Guid GetId(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.Id;
        }

        static internal Guid GetId(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.Id;
        }

        static public string GetAssembly(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.Assembly;
        }

        static internal string GetAssembly(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.Assembly;
        }

        static public string GetNamespace(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.Namespace;
        }

        static internal string GetNamespace(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.Namespace;
        }

        static public string GetNestingClass(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.NestingClass;
        }

        static internal string GetNestingClass(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.NestingClass;
        }

        static public string GetClass(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.Class;
        }

        static internal string GetClass(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.Class;
        }

        static public bool IsGeneric(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.IsGeneric;
        }

        static internal bool IsGeneric(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.IsGeneric;
        }

        static public List<TypeInfo> GetGenericArguments(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.GenericArguments;
        }

        static internal List<TypeInfo> GetGenericArguments(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.GenericArguments;
        }

        /// <summary>
        /// Null when the entry came from an identifier that did not resolve.
        /// </summary>
        static public Type GetDotNetType(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            return cache.DotNetType;
        }

        static internal Type GetDotNetType(TypeInfoCache aTypeInfoCache)
        {
            return aTypeInfoCache.DotNetType;
        }

        /// <summary>
        /// Property list of the loaded version. An unresolved type has no loaded version to reflect
        /// on, so it throws InvalidOperationException.
        /// </summary>
        static private List<TypeInfoPropertyInfo> GetTypeInfoPropertyInfos(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            if (cache.DotNetType == null)
            {
                throw new InvalidOperationException();
            }
            return GetTypeInfoPropertyInfos(aIndex, cache.LoadedVersion, cache);
        }

        /// <summary>
        /// Accepts any version. For a version other than the loaded one, a result exists only after
        /// SetPropertyTypeInfo calls followed by SetPropertyInfoComplete.
        /// </summary>
        static private List<TypeInfoPropertyInfo> GetTypeInfoPropertyInfos(int aIndex, int aVersion)
        {
            var cache = sInfoCache[aIndex];
            return GetTypeInfoPropertyInfos(aIndex, aVersion, cache);
        }

        /// <summary>
        /// A complete cache is answered from Infos. Otherwise only the loaded version can be
        /// computed, by reflecting every property through ReflectUtils.GetProperties; entries added
        /// earlier by single-property lookups are overwritten by name, and the cache is then marked
        /// complete. Example: a type at VersionAttribute 3 asked for version 2, with no complete
        /// stored data, throws ArgumentException for aVersion.
        /// </summary>
        static private List<TypeInfoPropertyInfo> GetTypeInfoPropertyInfos(int aIndex, int aVersion, TypeInfoCache aCache)
        {
            var propInfoCache = aCache.ProvidePropertyInfoCache(aVersion);
            if (propInfoCache.IsComplete)
            {
                return propInfoCache.Infos.Values.ToList();
            }
            else
            {
                if (aCache.DotNetType == null)
                {
                    throw new ArgumentException("Cannot compute property infos for non-loaded type!", "aIndex");
                }

                // The loaded version is read again from the attribute by the same rule as
                // LoadedVersion: 1 when the attribute is absent.
                Object attr = aCache.DotNetType.GetCustomAttributes(typeof(VersionAttribute), false).FirstOrDefault();
                int loadedVersion = (attr == null) ? 1 : ((VersionAttribute)attr).Version;

                if (aVersion != loadedVersion)
                {
                    throw new ArgumentException("Cannot compute property infos for non-loaded type version!", "aVersion");
                }

                PropertyInfo[] propInfos = ReflectUtils.GetProperties(aCache.DotNetType);

                foreach (var propInfo in propInfos)
                {
                    propInfoCache.Infos[propInfo.Name] = new TypeInfoPropertyInfo(propInfo);
                }

                propInfoCache.IsComplete = true;

                // ToList makes a new list on each call, but the info objects in it are the cached
                // ones.
                return propInfoCache.Infos.Values.ToList();
            }
        }

        /// <summary>
        /// Lookup at the loaded version; an unresolved type throws InvalidOperationException before
        /// any cache is touched.
        /// </summary>
        static private TypeInfoPropertyInfo GetTypeInfoPropertyInfo(int aIndex, String aPropertyName)
        {
            var cache = sInfoCache[aIndex];
            if (cache.DotNetType == null)
            {
                throw new InvalidOperationException();
            }
            return GetTypeInfoPropertyInfo(aIndex, aPropertyName, cache.LoadedVersion, cache);
        }

        static private TypeInfoPropertyInfo GetTypeInfoPropertyInfo(int aIndex, String aPropertyName, int aVersion)
        {
            var cache = sInfoCache[aIndex];
            return GetTypeInfoPropertyInfo(aIndex, aPropertyName, aVersion, cache);
        }

        /// <summary>
        /// Returns a stored entry for any version. Only a miss at the loaded version is filled, by
        /// reflecting that single property, and the new entry is added to Infos without marking the
        /// cache complete. A miss at another version throws ArgumentException, and a name the type
        /// lacks throws PropertyDoesNotExistException.
        /// </summary>
        static private TypeInfoPropertyInfo GetTypeInfoPropertyInfo(int aIndex, String aPropertyName, int aVersion, TypeInfoCache aCache)
        {
            var propInfoCache = aCache.ProvidePropertyInfoCache(aVersion);
            TypeInfoPropertyInfo propInfo;
            if (!propInfoCache.Infos.TryGetValue(aPropertyName, out propInfo))
            {
                if (aCache.DotNetType == null)
                {
                    throw new ArgumentException("Cannot compute property infos for non-loaded type!", "aIndex");
                }

                Object attr = aCache.DotNetType.GetCustomAttributes(typeof(VersionAttribute), false).FirstOrDefault();
                int loadedVersion = (attr == null) ? 1 : ((VersionAttribute)attr).Version;

                if (aVersion != loadedVersion)
                {
                    throw new ArgumentException("Cannot compute property infos for non-loaded type version!", "aVersion");
                }

                PropertyInfo dotNetPropInfo = null;
                dotNetPropInfo = ReflectUtils.GetProperty(aCache.DotNetType, aPropertyName);

                if (dotNetPropInfo == null)
                {
                    throw new PropertyDoesNotExistException(aCache.Identifier, aPropertyName);
                }

                propInfo = new TypeInfoPropertyInfo(dotNetPropInfo);
                propInfoCache.Infos[aPropertyName] = propInfo;
            }
            return propInfo;
        }

        /// <summary>
        /// Names of the loaded version's properties. The first call reflects over all properties of
        /// the type and registers the type of each one.
        /// </summary>
        static public List<String> GetPropertyNames(int aIndex)
        {
            var cache = GetTypeInfoPropertyInfos(aIndex);
            return cache.ConvertAll(aInfo => aInfo.Name);
        }

        static internal List<String> GetPropertyNames(TypeInfoCache aTypeInfoCache)
        {
            var cache = GetTypeInfoPropertyInfos(aTypeInfoCache.Index, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
            return cache.ConvertAll(aInfo => aInfo.Name);
        }

        static public List<String> GetPropertyNames(int aIndex, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfos(aIndex, aVersion);
            return cache.ConvertAll(aInfo => aInfo.Name);
        }

        static internal List<String> GetPropertyNames(TypeInfoCache aTypeInfoCache, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfos(aTypeInfoCache.Index, aVersion, aTypeInfoCache);
            return cache.ConvertAll(aInfo => aInfo.Name);
        }

        /// <summary>
        /// Type of one property at the loaded version; on a cache miss, only that property is
        /// reflected.
        /// </summary>
        static public TypeInfo GetPropertyTypeInfo(int aIndex, String aPropertyName)
        {
            var cache = GetTypeInfoPropertyInfo(aIndex, aPropertyName);
            return cache.TypeInfo;
        }

        static internal TypeInfo GetPropertyTypeInfo(TypeInfoCache aTypeInfoCache, String aPropertyName)
        {
            var cache = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
            return cache.TypeInfo;
        }

        static public TypeInfo GetPropertyTypeInfo(int aIndex, String aPropertyName, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfo(aIndex, aPropertyName, aVersion);
            return cache != null ? cache.TypeInfo : null;
        }

        static internal TypeInfo GetPropertyTypeInfo(TypeInfoCache aTypeInfoCache, String aPropertyName, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aVersion, aTypeInfoCache);
            return cache != null ? cache.TypeInfo : null;
        }

        /// <summary>
        /// The version the property's type had when this entry was built: that type's loaded
        /// version for reflected entries, or the version passed to SetPropertyTypeInfo for stored
        /// ones.
        /// </summary>
        static public int GetPropertyTypeVersion(int aIndex, String aPropertyName)
        {
            var cache = GetTypeInfoPropertyInfo(aIndex, aPropertyName);
            return cache.TypeVersion;
        }

        static internal int GetPropertyTypeVersion(TypeInfoCache aTypeInfoCache, String aPropertyName)
        {
            var cache = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
            return cache.TypeVersion;
        }

        static public int GetPropertyTypeVersion(int aIndex, String aPropertyName, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfo(aIndex, aPropertyName, aVersion);
            return cache.TypeVersion;
        }

        static internal int GetPropertyTypeVersion(TypeInfoCache aTypeInfoCache, String aPropertyName, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aVersion, aTypeInfoCache);
            return cache.TypeVersion;
        }

        static public PropertyInfo GetPropertyInfo(int aIndex, String aPropertyName)
        {
            var cache = GetTypeInfoPropertyInfo(aIndex, aPropertyName);
            return cache.DotNetInfo;
        }

        static internal PropertyInfo GetPropertyInfo(TypeInfoCache aTypeInfoCache, String aPropertyName)
        {
            var cache = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
            return cache.DotNetInfo;
        }

        /// <summary>
        /// DotNetInfo is null for entries built from stored data, so a version other than the
        /// loaded one gives null here.
        /// </summary>
        static public PropertyInfo GetPropertyInfo(int aIndex, String aPropertyName, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfo(aIndex, aPropertyName, aVersion);
            return cache.DotNetInfo;
        }

        static internal PropertyInfo GetPropertyInfo(TypeInfoCache aTypeInfoCache, String aPropertyName, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropertyName, aVersion, aTypeInfoCache);
            return cache.DotNetInfo;
        }

        /// <summary>
        /// Reflected PropertyInfo objects of the loaded version, in the order of the cache
        /// dictionary's values.
        /// </summary>
        public static PropertyInfo[] GetPropertyInfos(int aIndex)
        {
            var cache = GetTypeInfoPropertyInfos(aIndex);
            return cache.ConvertAll(aInfo => aInfo.DotNetInfo).ToArray();
        }

        internal static PropertyInfo[] GetPropertyInfos(TypeInfoCache aTypeInfoCache)
        {
            var cache = GetTypeInfoPropertyInfos(aTypeInfoCache.Index, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
            return cache.ConvertAll(aInfo => aInfo.DotNetInfo).ToArray();
        }

        static public PropertyInfo[] GetPropertyInfos(int aIndex, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfos(aIndex, aVersion);
            return cache.ConvertAll(aInfo => aInfo.DotNetInfo).ToArray();
        }

        static internal PropertyInfo[] GetPropertyInfos(TypeInfoCache aTypeInfoCache, int aVersion)
        {
            var cache = GetTypeInfoPropertyInfos(aTypeInfoCache.Index, aVersion, aTypeInfoCache);
            return cache.ConvertAll(aInfo => aInfo.DotNetInfo).ToArray();
        }

        /// <summary>
        /// Type-level attributes of the loaded version; throws InvalidOperationException for an
        /// unresolved type.
        /// </summary>
        static public List<Attribute> GetAttributes(int aIndex)
        {
            var cache = sInfoCache[aIndex];
            if (cache.DotNetType == null)
            {
                throw new InvalidOperationException();
            }
            return GetAttributes(aIndex, cache.LoadedVersion, cache);
        }

        static internal List<Attribute> GetAttributes(TypeInfoCache aTypeInfoCache)
        {
            if (aTypeInfoCache.DotNetType == null)
            {
                throw new InvalidOperationException();
            }
            return GetAttributes(aTypeInfoCache.Index, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
        }

        static public List<Attribute> GetAttributes(int aIndex, int aVersion)
        {
            var cache = sInfoCache[aIndex];
            return GetAttributes(aIndex, aVersion, cache);
        }

        static internal List<Attribute> GetAttributes(TypeInfoCache aTypeInfoCache, int aVersion)
        {
            return GetAttributes(aTypeInfoCache.Index, aVersion, aTypeInfoCache);
        }

        /// <summary>
        /// Serves a cached list for any version. On a miss, only the loaded version is computed,
        /// including inherited attributes, and then stored. Example: a type at version 2 asked for
        /// version 1, with no SetAttributes call for version 1, throws ArgumentException.
        /// </summary>
        static private List<Attribute> GetAttributes(int aIndex, int aVersion, TypeInfoCache aCache)
        {
            List<Attribute> attributes;
            if (!aCache.AttributesCaches.TryGetValue(aVersion, out attributes))
            {
                if (aCache.DotNetType == null)
                {
                    throw new ArgumentException("Cannot compute attributes list of non-loaded type!", "aIndex");
                }

                Object attr = aCache.DotNetType.GetCustomAttributes(typeof(VersionAttribute), false).FirstOrDefault();
                int loadedVersion = (attr == null) ? 1 : ((VersionAttribute)attr).Version;

                if (aVersion != loadedVersion)
                {
                    throw new ArgumentException("Cannot compute attributes list of non-loaded type version!", "aVersion");
                }

                // The list is cached and returned as it is, so later callers receive the same
                // instance.
                attributes = new List<Attribute>(aCache.DotNetType.GetCustomAttributes(true).ToList().ConvertAll(aObj => (Attribute)aObj));
                aCache.AttributesCaches[aVersion] = attributes;
            }
            return attributes;
        }

        /// <summary>
        /// Keeps the attributes whose runtime type is aAttributeType or is assignable to it.
        /// FindAll returns a new list, so the cached list is left as it was.
        /// </summary>
        static public List<Attribute> GetAttributes(int aIndex, Type aAttributeType)
        {
            var attributes = GetAttributes(aIndex);
            return attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
        }

        static internal List<Attribute> GetAttributes(TypeInfoCache aTypeInfoCache, Type aAttributeType)
        {
            var attributes = GetAttributes(aTypeInfoCache);
            return attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
        }

        static public List<Attribute> GetAttributes(int aIndex, Type aAttributeType, int aVersion)
        {
            var attributes = GetAttributes(aIndex, aVersion);
            return attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
        }

        static internal List<Attribute> GetAttributes(TypeInfoCache aTypeInfoCache, Type aAttributeType, int aVersion)
        {
            var attributes = GetAttributes(aTypeInfoCache, aVersion);
            return attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
        }

        /// <summary>
        /// Returns the property info's own list, which every later lookup of this property shares.
        /// </summary>
        static public List<Attribute> GetPropertyAttributes(int aIndex, String aPropName)
        {
            var propInfo = GetTypeInfoPropertyInfo(aIndex, aPropName);
            return propInfo.Attributes;
        }

        static internal List<Attribute> GetPropertyAttributes(TypeInfoCache aTypeInfoCache, String aPropName)
        {
            var propInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
            return propInfo.Attributes;
        }

        /// <summary>
        /// OfType is deferred, so the filtering over the shared attribute list happens only when
        /// the caller enumerates.
        /// </summary>
        static public IEnumerable<T> GetPropertyAttributes<T>(int aIndex, String aPropName) where T : Attribute
        {
            var propInfo = GetTypeInfoPropertyInfo(aIndex, aPropName);
            return propInfo.Attributes.OfType<T>();
        }

        static internal IEnumerable<T> GetPropertyAttributes<T>(TypeInfoCache aTypeInfoCache, String aPropName) where T : Attribute
        {
            var propInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
            return propInfo.Attributes.OfType<T>();
        }

        /// <summary>
        /// Returns false only when the type lacks the property. Other failures, such as an
        /// unresolved type, still throw. aResult is left unchanged when the result is false.
        /// </summary>
        static public Boolean TryGetPropertyAttributes(int aIndex, String aPropName, ref List<Attribute> aResult)
        {
            try
            {
                var propInfo = GetTypeInfoPropertyInfo(aIndex, aPropName);
                aResult = propInfo.Attributes;
                return true;
            }
            catch (PropertyDoesNotExistException)
            {
            }
            return false;
        }

        static internal Boolean TryGetPropertyAttributes(TypeInfoCache aTypeInfoCache, String aPropName, ref List<Attribute> aResult)
        {
            try
            {
                var propInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
                aResult = propInfo.Attributes;
                return true;
            }
            catch (PropertyDoesNotExistException)
            {
            }
            return false;
        }

        static public List<Attribute> GetPropertyAttributes(int aIndex, String aPropName, int aVersion)
        {
            var propInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, aVersion);
            return propInfo.Attributes;
        }

        static internal List<Attribute> GetPropertyAttributes(TypeInfoCache aTypeInfoCache, String aPropName, int aVersion)
        {
            var propInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aVersion, aTypeInfoCache);
            return propInfo.Attributes;
        }

        static public IEnumerable<T> GetPropertyAttributes<T>(int aIndex, String aPropName, int aVersion) where T : Attribute
        {
            var propInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, aVersion);
            return propInfo.Attributes.OfType<T>();
        }

        static internal IEnumerable<T> GetPropertyAttributes<T>(TypeInfoCache aTypeInfoCache, String aPropName, int aVersion) where T : Attribute
        {
            var propInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aVersion, aTypeInfoCache);
            return propInfo.Attributes.OfType<T>();
        }

        static public List<Attribute> GetPropertyAttributes(int aIndex, String aPropName, Type aAttributeType)
        {
            var propInfo = GetTypeInfoPropertyInfo(aIndex, aPropName);
            return propInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
        }

        static internal List<Attribute> GetPropertyAttributes(TypeInfoCache aTypeInfoCache, String aPropName, Type aAttributeType)
        {
            var propInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
            return propInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
        }

        /// <summary>
        /// Same contract as the overload without a type filter; the filtered result is a new list.
        /// </summary>
        static public Boolean TryGetPropertyAttributes(int aIndex, String aPropName, Type aAttributeType, ref List<Attribute> aResult)
        {
            try
            {
                var propInfo = GetTypeInfoPropertyInfo(aIndex, aPropName);
                aResult = propInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
                return true;
            }
            catch (PropertyDoesNotExistException)
            {
            }
            return false;
        }

        static internal Boolean TryGetPropertyAttributes(TypeInfoCache aTypeInfoCache, String aPropName, Type aAttributeType, ref List<Attribute> aResult)
        {
            try
            {
                var propInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
                aResult = propInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
                return true;
            }
            catch (PropertyDoesNotExistException)
            {
            }
            return false;
        }

        /// <summary>
        /// Same contract again; the stored sequence is deferred and is evaluated when enumerated.
        /// </summary>
        static public Boolean TryGetPropertyAttributes<T>(int aIndex, String aPropName, ref IEnumerable<T> aResult) where T : Attribute
        {
            try
            {
                var propInfo = GetTypeInfoPropertyInfo(aIndex, aPropName);
                aResult = propInfo.Attributes.OfType<T>();
                return true;
            }
            catch (PropertyDoesNotExistException)
            {
            }
            return false;
        }

        static internal Boolean TryGetPropertyAttributes<T>(TypeInfoCache aTypeInfoCache, String aPropName, ref IEnumerable<T> aResult) where T : Attribute
        {
            try
            {
                var propInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aTypeInfoCache.LoadedVersion, aTypeInfoCache);
                aResult = propInfo.Attributes.OfType<T>();
                return true;
            }
            catch (PropertyDoesNotExistException)
            {
            }
            return false;
        }

        static public List<Attribute> GetPropertyAttributes(int aIndex, String aPropName, Type aAttributeType, int aVersion)
        {
            var propInfo = GetTypeInfoPropertyInfo(aIndex, aPropName, aVersion);
            return propInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
        }

        static internal List<Attribute> GetPropertyAttributes(TypeInfoCache aTypeInfoCache, String aPropName, Type aAttributeType, int aVersion)
        {
            var propInfo = GetTypeInfoPropertyInfo(aTypeInfoCache.Index, aPropName, aVersion, aTypeInfoCache);
            return propInfo.Attributes.FindAll(aAttr => aAttributeType.IsAssignableFrom(aAttr.GetType()));
        }

        /// <summary>
        /// Stores type-level attributes for a version other than the loaded one; for the loaded
        /// version it does nothing, so reflected data is never replaced. The list is stored before
        /// it is filled, so an empty list is cached even if no name resolves. A later call for the
        /// same version replaces the list.
        /// </summary>
        static public void SetAttributes(int aIndex, List<String> aAttributeNames, int aVersion)
        {
            var cache = sInfoCache[aIndex];
            // An unresolved entry has LoadedVersion 0, so for such an entry any stored version
            // other than 0 is accepted.
            if (cache.LoadedVersion == aVersion)
            {
                return;
            }

            List<Attribute> attributeList = new List<Attribute>();
            cache.AttributesCaches[aVersion] = attributeList;

            foreach (var attributeName in aAttributeNames)
            {
                try
                {
                    // Only the attribute type is known, so each instance is created from its type
                    // alone through ReflectUtils.FastCreateObject. Any exception while resolving
                    // or creating it is swallowed, and that name is skipped.
                    var attrType = GetTypeInfo(attributeName).DotNetType;
                    if (attrType != null)
                    {
                        var attr = ReflectUtils.FastCreateObject(attrType) as Attribute;
                        if (attr != null)
                        {
                            attributeList.Add(attr);
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Adds or replaces the stored description of one property for a version other than the
        /// loaded one; it is ignored for the loaded version. Attribute names are handled as in
        /// SetAttributes. Call SetPropertyInfoComplete after the last property of a version,
        /// because full property lists for that version are refused until then.
        /// </summary>
        static public void SetPropertyTypeInfo(int aIndex, String aPropertyName, String aPropertyTypeIdentifier,
                                               int aPropertyTypeVersion, List<String> aPropertyAttributeNames, int aVersion)
        {
            var cache = sInfoCache[aIndex];
            if (cache.LoadedVersion == aVersion)
            {
                return;
            }

            var propInfoCache = cache.ProvidePropertyInfoCache(aVersion);
            List<Attribute> attributeList = new List<Attribute>();

            foreach (var attributeName in aPropertyAttributeNames)
            {
                try
                {
                    var attrType = GetTypeInfo(attributeName).DotNetType;
                    if (attrType != null)
                    {
                        var attr = ReflectUtils.FastCreateObject(attrType) as Attribute;
                        if (attr != null)
                        {
                            attributeList.Add(attr);
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }

            propInfoCache.Infos[aPropertyName] = new TypeInfoPropertyInfo(
                    aPropertyName,
                    aPropertyTypeIdentifier,
                    aPropertyTypeVersion,
                    attributeList
                );
        }

        /// <summary>
        /// Marks the property set of a stored version as complete. After that, GetPropertyNames and
        /// GetPropertyInfos for that version return exactly the entries added by
        /// SetPropertyTypeInfo. It is ignored for the loaded version, whose completeness is set by
        /// reflection.
        /// </summary>
        static public void SetPropertyInfoComplete(int aIndex, int aVersion)
        {
            var cache = sInfoCache[aIndex];
            if (cache.LoadedVersion == aVersion)
            {
                return;
            }

            var propInfoCache = cache.ProvidePropertyInfoCache(aVersion);
            propInfoCache.IsComplete = true;
        }

        static public bool IsAssignableFrom(int aIndex, TypeInfo aOtherTypeInfo)
        {
            var cache = sInfoCache[aIndex];

            return IsAssignableFrom(cache, aOtherTypeInfo);
        }

        /// <summary>
        /// Answers through Type.IsAssignableFrom and stores the answer under the other type's
        /// Index. The receiving type must be resolved. Type.IsAssignableFrom returns false for a
        /// null argument, so an unresolved other type gives false, and that answer is cached too.
        /// </summary>
        static internal bool IsAssignableFrom(TypeInfoCache aTypeInfoCache, TypeInfo aOtherTypeInfo)
        {
            Type dotNetType = aTypeInfoCache.DotNetType;
            if (dotNetType == null)
            {
                throw new InvalidOperationException();
            }

            bool result;
            if (aTypeInfoCache.AssignableFromCache.TryGetValue(aOtherTypeInfo.Index, out result))
            {
                return result;
            }

            result = dotNetType.IsAssignableFrom(aOtherTypeInfo.DotNetType);

            aTypeInfoCache.AssignableFromCache[aOtherTypeInfo.Index] = result;
            return result;
        }

        /// <summary>
        /// Returns the cached TypeInfo for a type, or creates one and files it under its type, its
        /// own Identifier and its Index. A TypeInfo without a resolved type is kept out of the
        /// by-type map.
        /// </summary>
        static public TypeInfo GetTypeInfo(Type aType)
        {
            TypeInfo info;
            if (!sTypeInfoByType.TryGetValue(aType, out info))
            {
                info = new TypeInfo(aType);
                if (info.DotNetType != null)
                {
                    sTypeInfoByType[info.DotNetType] = info;
                }
                sTypeInfoByIdentifier[info.Identifier] = info;
                sTypeInfoByIndex[info.Index] = info;
            }

            return info;
        }

        /// <summary>
        /// The lookup uses the string as given, but a new TypeInfo is filed under its own
        /// Identifier, which need not equal the argument.
        /// </summary>
        static public TypeInfo GetTypeInfo(String aTypeIdentifier)
        {
            TypeInfo info;
            if (!sTypeInfoByIdentifier.TryGetValue(aTypeIdentifier, out info))
            {
                info = new TypeInfo(aTypeIdentifier);
                if (info.DotNetType != null)
                {
                    sTypeInfoByType[info.DotNetType] = info;
                }
                sTypeInfoByIdentifier[info.Identifier] = info;
                sTypeInfoByIndex[info.Index] = info;
            }

            return info;
        }

        /// <summary>
        /// On a miss, a TypeInfo is built from the index and filed in every map it qualifies for,
        /// the same way as in the other two overloads.
        /// </summary>
        static public TypeInfo GetTypeInfo(int aTypeIndex)
        {
            TypeInfo info;
            if (!sTypeInfoByIndex.TryGetValue(aTypeIndex, out info))
            {
                info = new TypeInfo(aTypeIndex);
                if (info.DotNetType != null)
                {
                    sTypeInfoByType[info.DotNetType] = info;
                }
                sTypeInfoByIdentifier[info.Identifier] = info;
                sTypeInfoByIndex[info.Index] = info;
            }

            return info;
        }

        #endregion
    }
}
