using Norrorel.Framework.Scripting.Interfaces;

namespace Norrorel.Framework.FendaLin;

public partial class NorrorelScriptFendaLinWpfSandboxRules
{
    private readonly INorrorelScriptSandboxRules _sandboxRules;

    public NorrorelScriptFendaLinWpfSandboxRules(INorrorelScriptSandboxRules sandboxRules)
    {
        _sandboxRules = sandboxRules;
    }
}

public partial class NorrorelScriptFendaLinAspSandboxRules
{
    private readonly INorrorelScriptSandboxRules _sandboxRules;

    public NorrorelScriptFendaLinAspSandboxRules(INorrorelScriptSandboxRules sandboxRules)
    {
        _sandboxRules = sandboxRules;
    }
}
