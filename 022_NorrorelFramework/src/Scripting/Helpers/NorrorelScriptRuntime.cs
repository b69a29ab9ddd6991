/*
 * Holds the context one script run works in: the converter factory, registered script objects,
 * reference lists, index maps, cache objects, missing-row functions, the output log, and settings
 * such as language and time zone. Script objects join through AddObject, AddFunctions,
 * AddSubObject or the reference-list adders, and each of these calls SetRuntime on the object and
 * records it in ScriptObjectInstances with a root flag. The type-keyed tables are filled by the
 * Set and Register methods and read by the Get methods. Enum and object-type registrations go to a
 * NorrorelScriptRuntimeCache that may be shared between runtimes, while all other tables belong to
 * this instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Scripting.Converters;
using Norrorel.Framework.Scripting.Interfaces;
using Newtonsoft.Json;

namespace Norrorel.Framework.Scripting.Helpers
{
    public class NorrorelScriptRuntime : INotifyPropertyChanged
    {
        /// <summary>
        /// Only one factory is attached at a time; SetConverterFactory unregisters the previous one
        /// and points the new one back at this runtime.
        /// </summary>
        private INorrorelScriptValueConverterFactory _converterFactory;
        /// <summary>
        /// Assigned once in the constructor and possibly shared with other runtimes, so enum and
        /// type registrations made here are seen by every runtime using the same cache.
        /// </summary>
        private readonly NorrorelScriptRuntimeCache _runtimeCache;                                              
        #region Sandbox Enums

        /// <summary>
        /// Returns false when the enum type is already in the cache's set.
        /// </summary>
        public bool AddScriptEnum(Type scriptEnum)
        {
            return _runtimeCache.ScriptEnums.Add(scriptEnum);
        }

        public IEnumerable<Type> GetScriptEnums => _runtimeCache.ScriptEnums;

        #endregion

        #region Sandbox Object Types

        /// <summary>
        /// TryAdd keeps the first delegate registered for a type; a second call for the same type
        /// returns false and its delegate is not stored.
        /// </summary>
        public bool AddScriptObjectType(Type scriptObject, PopulateIntellisenseDelegate populateIntellisense = null)
        {
            return _runtimeCache.ScriptObjectTypes.TryAdd(scriptObject, populateIntellisense);
        }

        public IDictionary<Type, PopulateIntellisenseDelegate> GetScriptObjectTypes =>
            _runtimeCache.ScriptObjectTypes;

        #endregion

        #region Logging
        /// <summary>
        /// Filled by AppendToOutputLog only while IsLoggingEnabled is true or the caller forces it;
        /// nothing here removes entries.
        /// </summary>
        public List<NorrorelScriptLogLine> OutputLog { get; } = new List<NorrorelScriptLogLine>();
        #endregion

        #region _indexdict section

        /// <summary>
        /// Per collection type, a case-insensitive string map whose keys also serve as the
        /// intellisense values for that type.
        /// </summary>
        private readonly Dictionary<Type, CaseInsensitiveDictionary<string>> _indexmaps = new();

        #endregion

        #region _refdict section

        /// <summary>
        /// Reference list per element type T, filled by the AddReferenceList methods, which keep
        /// the first list registered for a given T.
        /// </summary>
        private readonly Dictionary<Type, INorrorelScriptRef> _refmaps = new Dictionary<Type, INorrorelScriptRef>();

        #endregion

        #region NonSerialized Section

        /// <summary>
        /// One cache object per registered type; registering again under the same type replaces the
        /// earlier one.
        /// </summary>
        private readonly Dictionary<Type, INorrorelScriptCacheObject> _cacheObjects = new();

        #endregion

        #region MissingRowAdder section

        /// <summary>
        /// Per collection type, a function taking the collection and a string and returning an
        /// object, set by SetMissingRowAdderForCollectionType.
        /// </summary>
        private readonly Dictionary<Type, Func<IBlobValueCollection, string, object>> _missingRowAdders = new();

        #endregion

        /// <summary>
        /// Every script object added to this runtime, mapped to true for root objects (AddObject,
        /// AddFunctions, reference lists) and false for sub-objects; Dictionary.Add throws if the
        /// same instance is added twice.
        /// </summary>
        public Dictionary<INorrorelScriptObject, bool> ScriptObjectInstances { get; } = new();

        /// <summary>
        /// Konstruktør
        /// </summary>
        /// <param name="runtimeCache">By default, the cache is isolated within this instance, but in high-performance solutions, it can be shared.</param>
        public NorrorelScriptRuntime(NorrorelDomainType forDomainType, string equationType, bool isLoggingEnabled,
            INorrorelScriptValueConverterFactory converterFactory, bool runsOnClientSide, int languageId, string timeZoneId, NorrorelScriptRuntimeCache runtimeCache)
        {
            // Runs first so the factory's Runtime points at this instance; a null converterFactory
            // throws here because SetConverterFactory dereferences it.
            SetConverterFactory(converterFactory);
            ForDomainTypeName = forDomainType?.Name;
            EquationType = equationType;
            IsLoggingEnabled = isLoggingEnabled;
            RunsOnClientSide = runsOnClientSide;
            // Without a shared cache this runtime creates its own, so its enum and type
            // registrations stay private to it.
            _runtimeCache = runtimeCache ?? new NorrorelScriptRuntimeCache();
            SandboxRules = new NorrorelScriptSandboxRules();
            LanguageId = languageId;
            // A null or empty timeZoneId falls back to the local zone's id; an unknown id makes
            // FindSystemTimeZoneById throw TimeZoneNotFoundException.
            CurrentTimeZone = TimeZoneInfo.FindSystemTimeZoneById(string.IsNullOrEmpty(timeZoneId) ? TimeZoneInfo.Local.Id : timeZoneId);
        }

        /// <summary>
        /// The old factory is told to Unregister before it is replaced; for
        /// PassthroughValueConverterFactory that sets its Runtime to null.
        /// </summary>
        public void SetConverterFactory(INorrorelScriptValueConverterFactory converterFactory)
        {
            if (_converterFactory != null)
                _converterFactory.Unregister();
            _converterFactory = converterFactory;
            _converterFactory.Runtime = this;
        }

        /// <summary>
        /// The result depends on the current factory; the passthrough factory, for example, returns
        /// the same kind of converter for every type.
        /// </summary>
        public INorrorelScriptValueConverter GetConverter(Type converterType)
        {
            return _converterFactory.Get(converterType);
        }

        public readonly NorrorelScriptSandboxRules SandboxRules;


        public CaseInsensitiveDictionary<string> GetIndexMapForBlobCollectionType(Type colltype)
        {
            return _indexmaps.GetValueForKey(colltype);
        }

        public ICollection<string> GetIntellisenseValuesForBlobCollectionType(Type colltype)
        {
            // Returns the map's keys as a new list, or an empty list when no map is stored for the
            // type.
            return _indexmaps.GetValueForKey(colltype)?.Keys.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Tries the ref list stored for colltype itself, then the one stored for the
        /// ListObjectType of the domain type matching colltype, and returns its codes from
        /// RefCodeToId, or an empty list when neither lookup finds one.
        /// </summary>
        public ICollection<string> GetIntellisenseValuesForRefList(Type colltype)
        {
            var reflist =
                (INorrorelScriptRefList)
                _refmaps.GetValueForKey(colltype) ?? (INorrorelScriptRefList) _refmaps.GetValueForKey(
                    NorrorelDomainType.GetByType(colltype)?.ListObjectType);
            return reflist?.RefCodeToId.Keys.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Same two-step lookup as GetIntellisenseValuesForRefList, returning the ref object
        /// itself.
        /// </summary>
        public INorrorelScriptRef GetInstanceOfRefObject(Type colltype)
        {
            return _refmaps.GetValueForKey(colltype) ?? _refmaps.GetValueForKey(NorrorelDomainType.GetByType(colltype)?.ListObjectType);
        }

        /// <summary>
        /// Replaces any earlier map for T, and a null indexmap stores an empty one; the key is
        /// exactly typeof(T), so lookups must pass that same type.
        /// </summary>
        public void SetIndexMapForCollectionType<T>(IDictionary<string, string> indexmap) where T : IIndexed<string>
        {
            _indexmaps[typeof(T)] = new CaseInsensitiveDictionary<string>(indexmap ?? new CaseInsensitiveDictionary<string>());
        }

        public void RegisterCacheObject<T>(T cacheObject) where T : INorrorelScriptCacheObject
        {
            _cacheObjects[typeof(T)] = cacheObject;
        }

        /// <summary>
        /// Keyed by the exact static T used at registration, so asking by a base or interface type
        /// does not find an object registered under its concrete type.
        /// </summary>
        public T GetCacheObject<T>() where T : INorrorelScriptCacheObject
        {
            return (T)_cacheObjects.GetValueForKey(typeof(T));
        }

        public Func<IBlobValueCollection, string, object> GetMissingRowAdderForCollectionType(Type colltype)
        {
            return _missingRowAdders.GetValueForKey(colltype);
        }

        public void SetMissingRowAdderForCollectionType<T>(Func<IBlobValueCollection, string, object> indexmap) where T : IBlobValueCollection
        {
            // Replaces any earlier function stored for T.
            _missingRowAdders[typeof(T)] = indexmap;
        }

        #region Properties section

        private INorrorelScriptExecutor _scriptExecutor;
        /// <summary>
        /// Supplies the script name, current line, nesting level and elapsed time for log lines;
        /// while it is null those fields are logged as null.
        /// </summary>
        public INorrorelScriptExecutor ScriptExecutor
        {
            get
            {
                return _scriptExecutor;
            }
            set
            {
                if (Equals(_scriptExecutor, value))
                {
                    return;
                }
                _scriptExecutor = value;
                OnPropertyChanged(nameof(ScriptExecutor));
            }
        }
        public string ForDomainTypeName { get; }
        public string EquationType { get; }
        private bool _isLoggingEnabled;
        public bool IsLoggingEnabled
        {
            get
            {
                return _isLoggingEnabled;
            }
            set
            {
                if (_isLoggingEnabled == value)
                {
                    return;
                }
                _isLoggingEnabled = value;
                OnPropertyChanged(nameof(IsLoggingEnabled));
            }
        }
        public bool RunsOnClientSide { get; }
        private bool _isDebugOutputEnabled;
        public bool IsDebugOutputEnabled
        {
            get
            {
                return _isDebugOutputEnabled;
            }
            set
            {
                if (_isDebugOutputEnabled == value)
                {
                    return;
                }
                _isDebugOutputEnabled = value;
                OnPropertyChanged(nameof(IsDebugOutputEnabled));
            }
        }
        private Exception _nestedEquationException;
        public Exception NestedEquationException
        {
            get
            {
                return _nestedEquationException;
            }
            set
            {
                if (Equals(_nestedEquationException, value))
                {
                    return;
                }
                _nestedEquationException = value;
                OnPropertyChanged(nameof(NestedEquationException));
            }
        }
        private int _languageId;
        public int LanguageId
        {
            get
            {
                return _languageId;
            }
            set
            {
                if (_languageId == value)
                {
                    return;
                }
                _languageId = value;
                OnPropertyChanged(nameof(LanguageId));
            }
        }
        
        private TimeZoneInfo _currentTimeZone;
        public TimeZoneInfo CurrentTimeZone
        {
            get
            {
                return _currentTimeZone;
            }
            set
            {
                if (Equals(_currentTimeZone, value))
                {
                    return;
                }
                _currentTimeZone = value;
                OnPropertyChanged(nameof(CurrentTimeZone));
            }
        }

        #endregion

        #region Property changed section

        /// <summary>
        /// The attribute sits on the backing field that the explicit add and remove accessors below
        /// use.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Logging section

        /// <summary>
        /// A one-argument call binds to this overload rather than the one with an optional flag,
        /// because C# prefers a candidate needing no omitted optional arguments; both end up
        /// showing the source location.
        /// </summary>
        public void AppendToOutputLog(string text)
        {
            AppendToOutputLog(text, true);
        }

        /// <summary>
        /// Appends the text to the script executor output where it then can be viewed given it was configured to be.
        /// </summary>
        /// <param name="text">The text to append.</param>
        /// <param name="showSourceLocation">Determines whether the source location should be shown in the log details, helps to locate errors when enabled.</param>
        public void AppendToOutputLog(string text, bool showSourceLocation = true)
        {
            // With showSourceLocation false, name, line and nesting level stay null, but elapsed
            // time is still read.
            var scriptName = showSourceLocation ? ScriptExecutor?.Name : null;
            var scriptLine = showSourceLocation ? ScriptExecutor?.GetCurrentLine() : null;
            var scriptNestedLevel = showSourceLocation ? ScriptExecutor?.GetNestedLevel() : null;
            var elapsedTime = ScriptExecutor?.GetElapsedTime();

            AppendToOutputLog(scriptName, scriptLine, scriptNestedLevel, text, elapsedTime);
        }

        public void AppendToOutputLog(string scriptName, int? scriptLine, int? scriptNestedLevel, string text, long? elapsedTime, bool forceAppend = false)
        {
            // When logging is off, the line is dropped unless forceAppend is set.
            if (IsLoggingEnabled || forceAppend)
            {
                OutputLog.Add(new NorrorelScriptLogLine(scriptName, scriptLine, scriptNestedLevel, text, elapsedTime));
            }
        }
        #endregion

        #region AddObjectToRuntime section

        /// <summary>
        /// Links the object to this runtime before recording it; the flag marks whether it is a
        /// root object.
        /// </summary>
        private TScriptObject Add<TScriptObject>(TScriptObject obj, bool rootScriptingObject) where TScriptObject : INorrorelScriptObject
        {
            obj.SetRuntime(this);
            ScriptObjectInstances.Add(obj, rootScriptingObject);
            return obj;
        }

        public void AddFunctions(INorrorelScriptObject functions)
        {
            Add(functions, true);
        }

        public void AddSubObject<TScriptObject>(TScriptObject subScriptingObject) where TScriptObject : INorrorelScriptObject
        {
            Add(subScriptingObject, false);
        }

        public TScriptObject AddObject<TScriptObject>(string name, object wrappedObject = null)
            where TScriptObject : INorrorelScriptObject, new()
        {
            // Root objects get no parent source object, and the wrapped object, possibly null,
            // becomes SourceObject.
            var scriptRootObject = new TScriptObject()
            {
                SourceObject = wrappedObject,
                ParentSourceObject = null,
                ScriptPropertyName = name
            };
            // RegisterScriptObject runs before Add, so SetRuntime is called only after
            // registration.
            scriptRootObject.RegisterScriptObject(this);
            return Add(scriptRootObject, true);
        }

        public void AddReferenceList<TScriptRefList, T>(string name, IList<T> refList, Func<T, bool> filter)
            where TScriptRefList : INorrorelScriptRefList, new()
            where T : IHasId, IHasCode
        {
            // A null filter passes the list as given; otherwise only matching items are copied
            // into a new list, so a filter keeping 2 of 5 items gives a 2-item source list.
            AddReferenceList<TScriptRefList, T>(name,
                (filter == null ? refList : refList.Where(filter).ToList()));
        }

        public void AddReferenceList<TScriptRefList, T>(string name, IList<T> refList)
            where TScriptRefList : INorrorelScriptRefList, new()
            where T : IHasId, IHasCode
        {
            var scriptRefList = new TScriptRefList()
            {
                SourceObject = refList,
                ParentSourceObject = null,
                ScriptPropertyName = name
            };
            scriptRefList.RegisterScriptObject(this);
            // TryAdd keeps only the first ref list per T, but every call still records its list
            // object in ScriptObjectInstances.
            _refmaps.TryAdd(typeof(T), scriptRefList);
            Add(scriptRefList, true);
        }

        public void AddFieldListItemsReferenceList<TScriptRefList, T>(string name, IList<T> reflist)
            where TScriptRefList : INorrorelScriptRefListWithFieldListItems, new()
            where T : IHasId, IHasCode, IHasListValues
        {
            // Unlike AddReferenceList, ParentSourceObject is left at whatever the type's
            // constructor sets.
            var scriptRefList = new TScriptRefList()
            {
                SourceObject = reflist,
                ScriptPropertyName = name
            };
            scriptRefList.RegisterScriptObject(this);
            _refmaps.TryAdd(typeof(T), scriptRefList);
            Add(scriptRefList, true);
        }
        #endregion
    }


}
