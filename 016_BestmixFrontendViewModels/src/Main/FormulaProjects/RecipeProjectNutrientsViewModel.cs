using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

/// <summary>
///     Matrix Stofftafel
///     Ergnäzungs-Projekte
/// </summary>
[UseViewFrom(typeof(FormulaProjectNutrientsViewModel<,,,,>))]
public sealed class RecipeProjectNutrientsViewModel : FormulaProjectNutrientsViewModel<RecipeProject, RecipeProjectTemplate, Recipe, RecipeTemplate, ListRecipe>
{
    #region Properties

    /// <summary>
    /// Gibt an, ob die Funktion zum Bearbeiten von Ober- und Untergrenzen in der Rezeptstückliste bzw. der
    /// Versorgungsmatrix aktiviert ist.
    /// </summary>
    public override bool HasFunctionManageLowerAndUpperLimits => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits);

    /// <summary>
    /// Gibt an, ob die Funktion zum Bearbeiten von Nährstoff-Vorgabewerten in der Versorgungsmatrix
    /// aktiviert ist.
    /// </summary>
    public override bool HasFunctionManageNutrientTargets => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageNutrientTargets);

    #endregion Properties
}
