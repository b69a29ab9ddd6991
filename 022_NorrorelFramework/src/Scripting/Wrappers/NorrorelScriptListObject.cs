using System;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;

namespace Norrorel.Framework.Scripting.Wrappers;

public abstract class NorrorelScriptListObject<T> : NorrorelScriptObject
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public T Source => (T)SourceObject;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        // List items are created and owned by NorrorelScriptList, so they are never registered
        // with the runtime themselves.
        throw new Exception(GetType().Name + ".RegisterScriptObject should not implement this method, class is misused if called.");
    }
}
