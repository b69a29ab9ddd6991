using Norrorel.Framework.Scripting.Helpers;
using System;

namespace Norrorel.Framework.Scripting.Interfaces;

/// <summary>
/// Interface classes that is meant to be wrapped by <see cref="Norrorel.Framework.Core.ScriptObject"/>
/// </summary>
public interface INorrorelScriptObject
{
    /// <summary>
    /// This is the name under which the object is exposed to scripts.
    /// </summary>
    string ScriptPropertyName { get; set; }
    void SetRuntime(NorrorelScriptRuntime runtime);
    void RegisterScriptObject(NorrorelScriptRuntime runtime);

    Type SourceType { get; set; }
    /// <summary>
    /// Used to get the source object when it is needed.
    /// </summary>
    Func<object> SourceObjectFetcher { get; set; }
    object SourceObject { get; set; }

    object ParentSourceObject { get; set; }
}
