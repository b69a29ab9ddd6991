/*
 * Loads a formula by id through the API function for opening formulas, deserializes the JSON
 * reply, keeps its client formula data in a field, and returns the recipe, ration or product that
 * matches this view model's formula kind.
 */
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

    public async Task<TFormula> Open(int entityId)
    {
        // The domain type comes from TFormula, so the server is asked for the same kind this view
        // model edits; ConfigureAwait(false) lets the rest of the method run off the calling
        // context.
        var globalGuaranteeResult = await ApiClient.ExecuteFunction(
                ApiFunction.OpenFormula,
                NorrorelDomainType.GetByType<TFormula>(),
                id: entityId)
            .ConfigureAwait(false);
        var globalGuaranteeResponse = globalGuaranteeResult;
        Dto.Formulas.OpenFormulaResult openFormulaResult;
        // The tracker scope covers only the JSON deserialization and ends when the using block
        // closes.
        using (var tracker = NorrorelTracker.StartRequest("OpenFormula FunctionResponse FromJson"))
        {
            openFormulaResult =
                globalGuaranteeResponse.Result.Json.FromJson<Dto.Formulas.OpenFormulaResult>();
        }
        // The field is set before the kind check, so it is kept even when the method then throws.
        _formulaDataForClientResult = openFormulaResult.FormulaDataForClientResult;

        // The flags are tested in the order recipe, ration, product; "as" yields null if the
        // chosen object is not a TFormula.
        return IsRecipe
            ? openFormulaResult.Recipe as TFormula
            : IsRation
                ? openFormulaResult.Ration as TFormula
                : IsProduct
                    ? openFormulaResult.Product as TFormula
                    : throw new NotImplementedException($"Open {typeof(TFormula).Name}");
    }

    #endregion
}
