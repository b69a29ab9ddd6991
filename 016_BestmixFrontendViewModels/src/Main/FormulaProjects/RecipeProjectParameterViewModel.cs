/*
 * Recipe flavour of the result-parameter matrix, with all three result-parameter editing functions
 * always turned on.
 */
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

/// <summary>
///     Matrix Ergebnisparameter
///     Ergnäzungs-Projekte
/// </summary>
[UseViewFrom(typeof(FormulaProjectParameterViewModel<,,,,>))]
public sealed class RecipeProjectParameterViewModel : FormulaProjectParameterViewModel<RecipeProject, RecipeProjectTemplate, Recipe, RecipeTemplate, ListRecipe>
{
    /// <summary>
    /// Unlike the limits and targets flags elsewhere, these flags do not depend on a function
    /// permission.
    /// </summary>
    protected override bool HasFunctionManageResultParameterValues => true;

    protected override bool HasFunctionManageResultParameterTargets => true;

    protected override bool HasFunctionManageResultParameterMinMax => true;
}
