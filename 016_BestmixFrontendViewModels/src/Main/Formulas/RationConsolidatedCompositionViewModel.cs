/*
 * Specialises the consolidated composition view model for rations and reuses the generic view
 * through UseViewFrom. The grid settings key depends on the ration's composition type, and the
 * limit and price functions are mapped to ration permissions. The root optimization option and the
 * root min/max column are always off.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Norrorel.Framework.DomainObjects;
using DevExpress.Xpf.Bars;
using System.Collections.Generic;
using System.Windows;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using CallerMemberNameAttribute = System.Runtime.CompilerServices.CallerMemberNameAttribute;
using DevExpress.Xpf.Grid;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Represents the view model for displaying the consolidated composition of a ration formula.
/// </summary>
/// <remarks>The grid setting key depends on whether the ration has an absolute or a percentage composition.</remarks>
[UseViewFrom(typeof(FormulaConsolidatedCompositionViewModel<>))]
public sealed class RationConsolidatedCompositionViewModel : FormulaConsolidatedCompositionViewModel<Ration>
{
    public RationConsolidatedCompositionViewModel(
        FormulaEditController controller,
        ISharedFormula sharedFormula,
        List<NorrorelGridTemplateSetting> consolidatedCompositionGridTemplateSettings,
        FormulaOpenedFrom formulaOpenedFrom)
        : base(controller, sharedFormula, consolidatedCompositionGridTemplateSettings, formulaOpenedFrom)
    {
    }

    #region Overriden properties

    /// <summary>
    /// Evaluated on each read, so GetOrCreateUserTemplateKey runs every time. If
    /// HasAbsoluteComposition changes, the next read returns the key for the other composition
    /// type, keeping absolute and percentage grid layouts separate.
    /// </summary>
    public override NorrorelUserSettingKey ConsolidatedGridSettingKey =>
        Entity.HasAbsoluteComposition
            ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_AbsoluteConsolidatedCompositionGrid)
            : Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageConsolidatedCompositionGrid);

    #endregion

    #region Function permissions

    /// <summary>
    /// Uses the same ration permission as the ration composition view model, so both tabs allow
    /// limit management together or not at all.
    /// </summary>
    protected override bool HasFunctionManageLowerAndUpperLimits =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits);

    protected override bool HasFunctionShowPrices =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_ShowPrices);

    /// <summary>
    /// Both flags are constant false, so no permission enables root optimization or the root
    /// min/max column here.
    /// </summary>
    protected override bool HasFunctionOptionRootOptimization => false;

    protected override bool HasFunctionColumnRootMinMax => false;

    #endregion
}
