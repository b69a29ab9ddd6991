/*
 * Exposes a list of recipe-project Recipe wrappers over ScriptRecipeProjectRecipeValue items to
 * scripts. Its registration covers the recipe's base formula, analysis values, composition and the
 * RecipeType enum.
 */
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Scripting.Base.Dtos;
using Bestmix.Domain.Scripting.Common.Enums;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeProjectEquation;

[CompileWithDynamicStubs]
public sealed class Recipes : NorrorelScriptList<Recipe, ScriptRecipeProjectRecipeValue>
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
    {
        // This passes typeof(Recipe), not typeof(Recipes), so the dependent registrations run only
        // when AddScriptObjectType returns true for the Recipe type.
        if (runtime.AddScriptObjectType(typeof(Recipe), null))
        {
            FormulaProjectFormula<ScriptRecipeProjectRecipeValue>.RegisterScriptObjectClass(runtime);
            AnalysisValues.RegisterScriptObjectClass(runtime);
            Composition.RegisterScriptObjectClass(runtime);

            runtime.AddScriptEnum(typeof(RecipeType));
        }
    }
}
