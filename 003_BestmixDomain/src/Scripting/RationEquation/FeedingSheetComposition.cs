/*
 * Script-visible list of feeding sheet composition entries, typed as FeedingSheetMaterial items
 * over feeding sheet composition values.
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
    public sealed class FeedingSheetComposition : NorrorelScriptList<FeedingSheetMaterial, ScriptFormulaFeedingSheetCompositionValue>
    {
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            // FeedingSheetMaterial is registered only when adding this list type returns true.
            if (runtime.AddScriptObjectType(typeof(FeedingSheetComposition), null))
            {
                FeedingSheetMaterial.RegisterScriptObjectClass(runtime);
            }
        }
    }
}
