/*
 * Exposes a list of Ration wrappers over ScriptRationProjectRationValue items to scripts. Its
 * registration repeats the dependent registrations of Ration.RegisterScriptObjectClass.
 */
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Scripting.Base.Dtos;
using Bestmix.Domain.Scripting.Common.Enums;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RationProjectEquation;

[CompileWithDynamicStubs]
public sealed class Rations : NorrorelScriptList<Ration, ScriptRationProjectRationValue>
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
    {
        // This passes typeof(Ration), not typeof(Rations), which is the same type
        // Ration.RegisterScriptObjectClass checks. Both methods therefore test the same type
        // before doing the same dependent registrations.
        if (runtime.AddScriptObjectType(typeof(Ration), null))
        {
            FormulaProjectFormula<ScriptRationProjectRationValue>.RegisterScriptObjectClass(runtime);
            AnalysisValues.RegisterScriptObjectClass(runtime);
            Composition.RegisterScriptObjectClass(runtime);

            runtime.AddScriptEnum(typeof(RationType));
        }
    }
}
