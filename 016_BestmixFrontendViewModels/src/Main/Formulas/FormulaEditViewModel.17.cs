using System.Windows;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Dto = Bestmix.Domain.Dtos;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Enums;
using Caliburn.Micro;
using DevExpress.Xpf.Grid;
using DtoFormulaData = Bestmix.Domain.Dtos.Multiblend.FormulaData;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula>
    : EditViewModelBase<TFormula>
        , IFormulaEditViewModel
        , ISharedFormula
        , IFormulaCompositionViewModelConductor<TFormula>
        , IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    #region Open

    public async Task<TFormula> Open()
    {
        var globalGuaranteeResult = await ApiClient.ExecuteFunction(
                ApiFunction.OpenFormula,
                NorrorelDomainType.GetByType<TFormula>(),
                entityId: entityId)
            .ConfigureAwait(false);
        var globalGuaranteeResponse = globalGuaranteeResult;
        Dto.Formulas.OpenFormulaResult openFormulaResult;
        using (var tracker = NorrorelTracker.StartRequest("OpenFormula FunctionResponse FromJson"))
        {
            openFormulaResult =
                globalGuaranteeResponse.Result.Json.FromJson<Dto.Formulas.OpenFormulaResult>();
        }
        // This is kept for later use by the editor. It is replaced on every open, even when the
        // cast below yields null.
        _formulaDataForClientResult = openFormulaResult.FormulaDataForClientResult;

        // The formula kind picks which field of the result is returned. A failed cast returns null
        // rather than throwing, and a type that is not a recipe, ration or product throws.
        return IsRecipe
            ? openFormulaResult.Recipe as TFormula
            : IsRation
                ? openFormulaResult.Ration as TFormula
                : IsProduct
                    ? openFormulaResult.Product as TFormula
                    : throw new NotImplementedException($"Open {typeof(TFormula).Name}");
    }

    #endregion
    /// <summary>
    /// Only a copy made by the wizard that has not been saved yet is intercepted, and only when
    /// moving to the product masters or declaration tab. Every other tab change goes straight to
    /// the base activation.
    /// </summary>
    public override async Task ActivateItemFromBaseAsync(IScreen newItem,
        bool closePrevious = true,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        if (FormulaOpenedFrom == FormulaOpenedFrom.CopyWizardWithoutSaving
            && (newItem is RecipeProductMastersViewModel or RecipeDeclarationViewModel))
        {
            var saveChecked = ShowSavePendingChangesDialog();
            if (saveChecked == true)
            {
                // After the save completes, activation continues to the requested tab below.
                await Save();
            }
            else
            {
                // If the user declines or closes the dialog, the current tab is re-activated and
                // the requested tab is never opened. The dialog result can be null, so anything
                // other than true counts as a refusal.
                await ChangeActiveItemAsync(ActiveItem, closePrevious, cancellationToken);
                return;
            }
        }

        await base.ActivateItemFromBaseAsync(newItem, closePrevious, cancellationToken);
    }
}
