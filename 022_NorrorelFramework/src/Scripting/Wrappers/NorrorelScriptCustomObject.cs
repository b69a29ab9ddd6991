/*
 * Base for script objects that register by adding their own runtime type to the runtime.
 */
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;

namespace Norrorel.Framework.Scripting.Wrappers;

public abstract class NorrorelScriptCustomObject : NorrorelScriptObject
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        runtime.AddScriptObjectType(GetType());
    }
}
