/*
 * Two script reference lists: one maps codes to ids, and the other also maps each id to named
 * sub-values, both through case-insensitive dictionaries.
 */
using System.Collections.Generic;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Scripting.Interfaces;

public interface INorrorelScriptRefList : INorrorelScriptRef, INorrorelScriptObject
{
    CaseInsensitiveDictionary<int> RefCodeToId { get; }

    #region Script functions
    int Get(string index);
    #endregion
}

public interface INorrorelScriptRefListWithFieldListItems : INorrorelScriptRef, INorrorelScriptObject
{
    CaseInsensitiveDictionary<int> RefCodeToId { get; }
    Dictionary<int, CaseInsensitiveDictionary<object>> IdAndCodeToValue { get; }

    #region Script functions
    /// <summary>
    /// Values come back as object, looked up either by id or by code, each with a subcode.
    /// </summary>
    object Get(int id, string subcode);
    object Get(string index, string subcode);
    #endregion
}
