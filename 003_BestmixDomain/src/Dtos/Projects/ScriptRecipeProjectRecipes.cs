/*
 * Typed list of recipe values exposed as IScriptFormulaProjectFormulas.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Projects;

public class ScriptRecipeProjectRecipes : List<ScriptRecipeProjectRecipeValue>, IScriptFormulaProjectFormulas
{
}
