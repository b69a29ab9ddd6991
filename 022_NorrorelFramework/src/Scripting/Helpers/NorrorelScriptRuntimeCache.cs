/*
 * Holds registered script enums and object types so that several runtimes can share them, plus a
 * concurrent map that gives each equation type its own cache, created on first request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Norrorel.Framework.Scripting.Helpers;

public class NorrorelScriptRuntimeCacheByEquationType : ConcurrentDictionary<string, NorrorelScriptRuntimeCache>
{
    /// <summary>
    /// Returns the cache stored for equationType, storing a new empty one on first use; a null key
    /// makes ConcurrentDictionary throw ArgumentNullException.
    /// </summary>
    public NorrorelScriptRuntimeCache Get(string equationType)
    {
        if (!TryGetValue(equationType, out var result))
        {
            result = new NorrorelScriptRuntimeCache();
            TryAdd(equationType, result);
        }

        return result;
    }
}

public class NorrorelScriptRuntimeCache
{
    internal HashSet<Type> ScriptEnums { get; } = new();
    internal ConcurrentDictionary<Type, PopulateIntellisenseDelegate> ScriptObjectTypes { get; } = new();
}
