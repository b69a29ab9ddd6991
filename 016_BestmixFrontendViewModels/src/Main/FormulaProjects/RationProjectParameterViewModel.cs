/*
 * Parameter tab of a ration project. It gates result-parameter edits on the ration project
 * function permissions, adds a concentrate ingredient pricelist field after the general pricelist,
 * and shows the composition type as a read-only text. An optional callback, given at construction,
 * is run when the selection tab changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

public sealed class RationProjectParameterViewModel : FormulaProjectParameterViewModel<
    RationProject,
    RationProjectTemplate,
    Ration,
    RationTemplate,
    ListRation>
{
    /// <summary>
    /// This may be null. In that case OnSelectionTabChanged does nothing.
    /// </summary>
    private readonly Action? _onSelectionTabChanged;

    protected override bool HasFunctionManageResultParameterValues
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ManageResultParameterValues);
        }
    }

    protected override bool HasFunctionManageResultParameterTargets
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ManageResultParameterTargets);
        }
    }

    protected override bool HasFunctionManageResultParameterMinMax
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ManageResultParameterMinMax);
        }
    }

    /// <summary>
    /// Callers that pass no callback get a view model whose tab-change notification has no effect.
    /// </summary>
    public RationProjectParameterViewModel(Action? onSelectionTabChanged = null)
    {
        _onSelectionTabChanged = onSelectionTabChanged;
    }

    public void OnSelectionTabChanged()
    {
        if (_onSelectionTabChanged is not null)
            _onSelectionTabChanged();
    }

    /// <summary>
    /// The field is bound to ConcentrateIngredientPricelist and keyed ConcPricelist. Edits go
    /// through the ProjectSetConcentrateIngredientPricelist function.
    /// </summary>
    internal override async Task SetGeneralParametersFormContextAfterPricelist(NorrorelFormContext<RationProject> ctx)
    {
           await AddPricelistToFormContext(ctx, BestmixToken.Field_ConcentrateIngredientPricelist, x => x.ConcentrateIngredientPricelist, ApiFunction.ProjectSetConcentrateIngredientPricelist, FormulaProjectFormFieldKey.ConcPricelist);
    }

    /// <summary>
    /// The field shows the translated name of CompositionType at width L and is keyed Composition.
    /// It is read-only, so this tab cannot change the composition.
    /// </summary>
    internal override void SetCompositionTypeForRationProject(
    NorrorelFormContext<RationProject> ctx)
        => ctx.AddFieldText(BestmixToken.Field_Composition, x => x.CompositionType.TranslateToken.TokenTranslatedValue, DisplayWidth.L)
              .WithKey(FormulaProjectFormFieldKey.Composition)
              .WithIsReadOnly(true);
}
