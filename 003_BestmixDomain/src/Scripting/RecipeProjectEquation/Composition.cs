/*
 * Exposes a recipe-project recipe's composition to scripts as a list of Material wrappers over
 * ScriptFormulaCompositionValue items. Material adds nothing to the base material.
 */
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Formulas;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeProjectEquation;

[CompileWithDynamicStubs]
public sealed class Composition : NorrorelScriptList<Material, ScriptFormulaCompositionValue>
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
    {
        // The base material is registered only when AddScriptObjectType returns true for
        // Composition.
        if (runtime.AddScriptObjectType(typeof(Composition), null))
        {
            Base.Dtos.Material.RegisterScriptObjectClass(runtime);
        }
    }
}

#region Class Material

[CompileWithDynamicStubs]
public sealed class Material : Base.Dtos.Material
{
}

#endregion
