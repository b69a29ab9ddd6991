using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Scripting.Helpers;

namespace Norrorel.Framework.Scripting.Wrappers;

public abstract class NorrorelScriptFunctionExecutor : NorrorelScriptObject
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        // Registers the concrete type so its functions become available to scripts.
        runtime.AddScriptObjectType(GetType());
    }

    /// <summary>
    ///     Use this method for script properties that have not yet been developed.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected void AppendToScriptLogNotYetImplemented()
    {
        // Logged with the source location shown, as with every single-argument call.
        AppendToOutputLog("Not yet implemented");
    }
}
