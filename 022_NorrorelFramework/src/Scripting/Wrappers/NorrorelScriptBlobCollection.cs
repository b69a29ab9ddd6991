/*
 * Wraps a blob value collection for scripts. Source casts the wrapped object to the collection
 * type, and the value wrappers look rows up in it by domain key after first passing each script
 * index through MappedIndex. SetRuntime must run before indexing, because it loads the per-type
 * index map from the runtime. Converter tells the value wrappers how to convert values, and
 * CreateMissingRowOnGet tells them whether a read may add a missing row. Registering the
 * collection as a script object throws.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;

namespace Norrorel.Framework.Scripting.Wrappers;

/// <summary>
///     Base class for blob collections wrapper.
///     Shouldn't use NorrorelScriptObject methods.
/// </summary>
public abstract class NorrorelScriptBlobCollection<T>(bool createMissingRowOnGet = false)
    : NorrorelScriptObject
    where T : IBlobValueCollection
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public T Source => (T)SourceObject;

    /// <summary>
    /// The converter the value wrappers read and write through; null for a collection without one.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual INorrorelScriptValueConverter Converter => null;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool CreateMissingRowOnGet { get; } = createMissingRowOnGet;

    private CaseInsensitiveDictionary<string> _indexMap;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public string MappedIndex(string index)
    {
        if (_indexMap.IsNullOrEmpty())
        {
            return index;
        }

        // GetValueForKey yields null for a key the map lacks, so an unmapped index falls back to
        // the index the script gave.
        return _indexMap.GetValueForKey(index) ?? index;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void SetRuntime(NorrorelScriptRuntime runtime)
    {
        base.SetRuntime(runtime);
        // The map is fetched by the collection type T alone, not by this instance. MappedIndex
        // depends on this call having run.
        _indexMap = Runtime.GetIndexMapForBlobCollectionType(typeof(T));
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        // A collection is reached through its owning wrapper rather than registered as a script
        // object, so reaching this means the class is being used wrongly.
        throw new Exception(
            $"{GetType().Name}.RegisterScriptObject should not implement this method, class is misused if called."
        );
    }
}
