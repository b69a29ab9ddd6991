/*
 * Nutrients tab of a ration project, which maps the base view model's limit and nutrient-target
 * switches to the ration function permissions.
 */
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

[UseViewFrom(typeof(FormulaProjectNutrientsViewModel<,,,,>))]
public sealed class RationProjectNutrientsViewModel : FormulaProjectNutrientsViewModel<
    RationProject,
    RationProjectTemplate,
    Ration,
    RationTemplate,
    ListRation>
{
    /// <summary>
    /// Both properties check permissions again on every read, so a permission change shows up the
    /// next time the property is read.
    /// </summary>
    public override bool HasFunctionManageLowerAndUpperLimits
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits);
        }
    }

    public override bool HasFunctionManageNutrientTargets
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageNutrientTargets);
        }
    }
}
