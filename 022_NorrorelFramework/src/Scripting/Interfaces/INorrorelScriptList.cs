/*
 * Script object with a settable function that wraps each raw value into a script object.
 */
using System;

namespace Norrorel.Framework.Scripting.Interfaces
{
    public interface INorrorelScriptList : INorrorelScriptObject
    {
        Func<object, INorrorelScriptObject> WrappedValueScriptObjectBuilder { get; set; }
    }
}
