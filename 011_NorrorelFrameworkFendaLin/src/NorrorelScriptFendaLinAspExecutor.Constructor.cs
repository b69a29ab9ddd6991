using System.Collections.Generic;
using System.Diagnostics;
using Norrorel.Framework.Scripting.Helpers;

namespace Norrorel.Framework.FendaLin;

public partial class NorrorelScriptFendaLinAspExecutor
{
    private NorrorelScriptRuntime _runtime;
    private readonly Stopwatch _sw = new Stopwatch();
    private readonly Stack<string> _macroNameStack = new Stack<string>();

    public NorrorelScriptFendaLinAspExecutor()
    {
        Sandboxed = true;
    }
}
