/*
 * Script-visible list of ration composition entries, holding Material items over composition
 * values.
 */
using Bestmix.Domain.Scripting.Base.Dtos;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using System.ComponentModel;
using Bestmix.Domain.Dtos.Formulas;
using Norrorel.Framework.Demystification;

namespace Bestmix.Domain.Scripting.RationEquation
{
	[Demystify]
	public sealed class Composition : NorrorelScriptList<Material, ScriptFormulaCompositionValue>
    {
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            // Material is registered only when AddScriptObjectType returns true for this list
            // type, so repeated calls add nothing further.
            if (runtime.AddScriptObjectType(typeof(Composition), null))
            {
                Material.RegisterScriptObjectClass(runtime);
            }
        }

    }
}
