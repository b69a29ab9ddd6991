/*
 * Adapts the generic ingredient evaluation wizard step to rations by supplying the ration price
 * permission, the user's composition decimal count and the ration shared function for calculating
 * wizard rows.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.MaterialEvaluation;

[UseViewFromAttribute(typeof(WizardIngredientEvaluationViewModel<>))]
public class RationWizardIngredientEvaluationViewModel : WizardIngredientEvaluationViewModel<Ration>
{
    protected override bool HasPermissionToShowPricesOnFormula => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices);

    protected override int CompositionNumberOfDecimals
    {
        get
        {
            // The setting is stored as JSON. When the key has no value, four decimals are used; a
            // stored "2" deserializes to 2.
            var settings = UserSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsRation_CompositionDecimals.Name);
            return settings == null ? 4 : settings.FromJson<int>();
        }
    }

    protected override Norrorel.Framework.NorrorelEnums.NorrorelSharedFunction MaterialEvaluationCalculateWizardRows => SharedFunction.RationMaterialEvaluationCalculateWizardRows;

    public RationWizardIngredientEvaluationViewModel(Ration ration, SharedMaterialEvaluation sharedState, bool functionalityAfterCalculatingResult = false)
        : base(ration, sharedState, functionalityAfterCalculatingResult)
    {
    }
}
