using System.Collections.Generic;
using System.Diagnostics;
using Norrorel.Framework.Scripting.Helpers;

namespace Norrorel.Framework.FendaLin;

public partial class NorrorelScriptFendaLinWpfExecutor
{
    private NorrorelScriptRuntime _runtime;
    private readonly Stopwatch _sw = new Stopwatch();
    private readonly Stack<string> _macroNameStack = new Stack<string>();

    /// <summary>
    /// Scripts run sandboxed unless the caller says otherwise.
    /// </summary>
    public NorrorelScriptFendaLinWpfExecutor(bool sandboxed = true)
    {
        Sandboxed = sandboxed;
    }
}
