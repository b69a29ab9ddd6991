/*
 * Recipe variant of the consolidated composition view model. It picks the user-setting key for the
 * consolidated grid and supplies the four recipe permission checks the base class consults, while
 * its view is taken from the generic type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaConsolidatedCompositionViewModel<>))]
public sealed class RecipeConsolidatedCompositionViewModel : FormulaConsolidatedCompositionViewModel<Recipe>
{
    public RecipeConsolidatedCompositionViewModel(FormulaEditController controller, ISharedFormula sharedFormula, List<NorrorelGridTemplateSetting> consolidatedCompositionGridTemplateSettings, FormulaOpenedFrom formulaOpenedFrom)
        : base(controller, sharedFormula, consolidatedCompositionGridTemplateSettings, formulaOpenedFrom)
    {
    }

    /// <summary>
    /// The key comes from the controller for the percentage consolidated grid setting, so the grid
    /// layout is stored under a key the controller gets or creates.
    /// </summary>
    public override NorrorelUserSettingKey ConsolidatedGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageConsolidatedCompositionGrid);
    
    protected override bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits);
    
    protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices);
    
    protected override bool HasFunctionOptionRootOptimization => Permissions.HasFunctionPermission(BestmixFunctionPermission.Option_RootOptimization);
    
    /// <summary>
    /// The base calls this a column check, but it rests on the same root min/max recipe permission
    /// that the composition view model uses.
    /// </summary>
    protected override bool HasFunctionColumnRootMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageRootMinMax);
}
