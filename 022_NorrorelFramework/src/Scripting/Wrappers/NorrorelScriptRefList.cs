/*
 * Maps a list of coded entities to their ids, so that scripts can turn a code into an id.
 * Assigning SourceObject builds the code-to-id lookup: an entity type that has equation codes is
 * keyed by EquationCode, otherwise by Code. Get with a string looks the code up and logs the
 * result; Get with an int returns the number unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using ScriptCase = Norrorel.Framework.Helpers.CaseInsensitiveDictionary<int>;

namespace Norrorel.Framework.Scripting.Wrappers;

[ComVisible(true)]
[EditorBrowsable(EditorBrowsableState.Never)]
public abstract class NorrorelScriptRefList<T> : NorrorelScriptObject, INorrorelScriptRefList
    where T : IHasId, IHasCode
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public ScriptCase RefCodeToId { get; private set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override object SourceObject
    {
        // Returns only what was assigned; unlike the base class, this getter never calls
        // SourceObjectFetcher.
        get => protSourceObject;
        set
        {
            protSourceObject = value;
            if (protSourceObject is IEnumerable<IHasId> items)
            {
                // The choice is made from T, not from each item, so every item must implement
                // IHasEquationCode when T does.
                RefCodeToId = typeof(IHasEquationCode).IsAssignableFrom(typeof(T))
                    ? items.ToCaseInsensitiveDictionary(x => ((IHasEquationCode)x).EquationCode, x => x.Id)
                    : items.ToCaseInsensitiveDictionary(x => ((IHasCode)x).Code,  x => x.Id);
            }
            else
            {
                // A null or non-enumerable source still leaves a usable empty lookup rather than
                // null.
                RefCodeToId = [];
            }
        }
    }

    /// <summary>
    ///     Edit function to implement, see NorrorelScriptRefList for implementation.
    /// </summary>
    public int Get(string index)
    {
        return GetIdForIndex(index);
    }

    /// <summary>
    ///     Edit function to implement, see NorrorelScriptRefList for implementation.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int Get(int index)
    {
        // A numeric index is taken to be an id already, so it comes back unchanged without any
        // lookup or log line.
        return index;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected int GetIdForIndex(string index)
    {
        var retVal = RefCodeToId.GetValueForKey(index);
        // Logs each lookup, whether the code is found or not.
        AppendToOutputLog($"'{ScriptPropertyName}.Get(\"{index}\")' : '{FormatValue(retVal)}'");

        return retVal;
    }
}
