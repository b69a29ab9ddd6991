/*
 * Runs two composition actions on a formula: an enzyme evaluation for one selected row, and moving
 * dropped or pasted rows into another formula or sub formula. Both call a backend function and
 * pass its result to
 * FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction before
 * refreshing the view. The move is wrapped in _semaphoreCompositionManipulation, so only one move
 * runs at a time. After a move it rebuilds the composition and analysis, marks the moved materials
 * as changed and tells the Controller about every affected formula.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Dynamic.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.ImportExport.Domain.Dtos;
using Caliburn.Micro;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// ModelFormula, Ration, RationSet, Pen RationSet
/// </summary>
/// <typeparam name="TFormula"></typeparam>
[SuppressMessage("Minor Code Smell", "S3925:\"ISerializable\" should be implemented correctly", Justification = "<Ausstehend>")]
public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler
    where TFormula : Formula
{
    public async Task EnzymeEvaluation(CompositionRow selectedItem)
    {
        // A null selection or a non-enzyme material shows an information box and stops before any
        // backend call.
        if (selectedItem == null || selectedItem.MaterialConstraint.IsEnzyme == false)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_EnzymeEvaluationNoEnzymeSelected, BestmixToken.Field_EnzymeEvaluation, MsgBoxButton.OK, MsgBoxImage.Information, showAsPopup: false, disableOwner: false, defaultButton: MsgBoxResult.Ok);
            return;
        }

        if (selectedItem.IsProductMaterial)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_EnzymeEvaluationOnProductMaterialNotPossible, BestmixToken.Field_EnzymeEvaluation, MsgBoxButton.OK, MsgBoxImage.Information, showAsPopup: false, disableOwner: false, defaultButton: MsgBoxResult.Ok);
            return;
        }

        Controller.ReportUnavailableAndUnUsedMaterials();

        var parentFormulaId = selectedItem.ParentFormulaTypedId.Id;
        var parentFormulaDtoName = selectedItem.ParentFormulaTypedId.DomainTypeName;
        var materialTypedId = selectedItem.MaterialTypedId;
        // The values go into the argument in this order: parent formula id, its domain type name,
        // the material typed id, then the concentrate flag.
        var arg = new FunctionArgument().WithInt(parentFormulaId).WithString(parentFormulaDtoName).WithTypedId(materialTypedId).WithBool(selectedItem.MaterialConstraint.IsConcentrate);
        var result = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaEnzymeEvaluation, Formula, arg);
        if (!result.Success)
            return;

        var resultObj = result.Result?.Json.FromJson<FormulaEnzymeEvaluationResult>();

        // Only RunEvaluationEquation is taken from the evaluation result and wrapped, so the edit
        // view model handles it like any other executed formula function.
        var execObj = new ExecutedFormulaFunctionResult(resultObj.RunEvaluationEquation);
        await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(execObj);
        var ingredients = await ApiClient.GetListObjects<ListIngredient>(ApiFilter.ForField(nameof(Ingredient.Id), materialTypedId.Id));
        var firstIngredient = ingredients.FirstOrDefault();
        var dialogContext = new FormDialogViewModel(BestmixToken.Field_EnzymeEvaluationFor.WithParams(firstIngredient?.DisplayValue), null, BestmixImage.Enzyme, defaultwidth: 800, defaultheight: 600)
        {
            UseModernStyle = false
        };
        var formContext = new NorrorelFormContext<FormulaEnzymeEvaluationResult>(dialogContext);
        CreatePriceText(resultObj, formContext, BestmixToken.Field_PriceWithoutEnzyme, x => x.PriceWithoutEnzyme);
        CreatePriceText(resultObj, formContext, BestmixToken.Field_PriceWithEnzyme, x => x.PriceWithEnzyme);
        var fieldProfit = formContext.AddFieldNumeric(BestmixToken.Field_Profit, x => x.Profit, DisplayWidth.W150);
        // Profit is shown read-only, bound one way, with two decimals, and carries the unit of the
        // formula's total price as a postfix.
        fieldProfit.PostfixToken = Formula.VisualTotalPriceOnTop.UnitDescriptionOrNoDescription.AsToken();
        fieldProfit.IsReadOnly = true;
        fieldProfit.IsOneWayBinding = true;
        fieldProfit.NumberOfDecimals = 2;
        // The entity is set after all fields are added and before the form context is attached to
        // the dialog.
        formContext.Entity = resultObj;
        dialogContext.FormContext = formContext;
        await DialogProvider.ShowDialog(dialogContext, this);
        // Runs only after the dialog has closed, because ShowDialog is awaited.
        ResetNewStateForNewlyAddedMaterial(selectedItem);
    }

    public async Task AddMaterialsToParentFormula(IList<object> list, NorrorelTypedId formulaTypedId, CompositionRow compositionRow, DragDropTargetMode mode, bool setIsConcentrate, bool isMovedViaDragDrop, INorrorelGridContext dropCompositionContext)
    {
        // Moves are serialized here. The finally block releases the semaphore on every exit,
        // including the early return when nothing is left to move.
        await _semaphoreCompositionManipulation.WaitAsync();

        try
        {
            var materialArgs = new List<FormulaMaterialArg>();
            // Only CompositionRow items produce move arguments. Any other objects in the list are
            // ignored.
            materialArgs.AddRange(list.OfType<CompositionRow>().Select(x => new FormulaMaterialArg(x.ParentFormulaTypedId, x.MaterialTypedId, x.MaterialConstraint.IsConcentrate)));
            // The existing formula is fully recalculated if any moved row is a fixed material or
            // the target row is fixed.
            var allRecalculateExisitingFormula = list.OfType<CompositionRow>().Any(x => x.IsFixedMaterial) || (compositionRow != null && compositionRow.IsFixed);
            NorrorelTypedId swapToMaterialTypedId = null;
            var isSwapPossibleBecauseOfConcentrate = false;
            if (compositionRow != null)
            {
                // If the target row is a recipe base and the drop mode is neither Before nor After
                // (for example On), that row's material becomes the formula to move into, with no
                // swap. Otherwise the target row's material is the swap partner, and a concentrate
                // swap is allowed only for Before.
                if (compositionRow.IsRecipeBase && mode != DragDropTargetMode.After && mode != DragDropTargetMode.Before)
                {
                    formulaTypedId = compositionRow.MaterialTypedId;
                    swapToMaterialTypedId = null;
                }
                else
                {
                    swapToMaterialTypedId = compositionRow.MaterialTypedId;
                    isSwapPossibleBecauseOfConcentrate = mode == DragDropTargetMode.Before;
                }
            }

            // Rows that already belong to the target formula are dropped, matched by both id and
            // domain type name. For example, dropping rows onto their own formula leaves the list
            // empty and returns.
            materialArgs.RemoveAll(x => x.MaterialParentFormulaTypedId.Id == formulaTypedId.Id && x.MaterialParentFormulaTypedId.DomainTypeName == formulaTypedId.DomainTypeName);
            if (materialArgs.IsNullOrEmpty())
                return;

            var materialsArg = new FormulaMaterialsArg(materialArgs);
            var arg = new FormulaMoveMaterialsArg(materialsArg, formulaTypedId, swapToMaterialTypedId, isSwapPossibleBecauseOfConcentrate, setIsConcentrate, AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation, allRecalculateExisitingFormula);
            var result = new FunctionResponse();
            // _isUsedInProject decides whether the move runs as an API function or as a shared
            // function. Both receive the same argument.
            if (_isUsedInProject)
            {
                result = await ExecuteFunction(ApiFunction.FormulaMoveMaterials, Formula, arg);
            }
            else
            {
                result = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaMoveMaterials, Formula, arg);
            }

            if (result.Success)
            {
                var execObj = result.Result?.Json.FromJson<ExecutedFormulaFunctionResult>();
                await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(execObj);
            }

            if (result.Success)
            {
                foreach (var item in list)
                {
                    if (item is not CompositionRow row)
                        continue;

                    row.Mix = false;
                    ResetNewStateForNewlyAddedMaterial(row);
                    // The last flag is true only when the drop was On a recipe-base row. It tells
                    // the own-materials helper that the rows went into that sub formula.
                    _ownMaterialsHelper?.SyncOwnMaterialsAfterMovingMaterial(row.MaterialTypedId, row.ParentFormulaTypedId,
                        compositionRow?.MaterialTypedId, compositionRow?.ParentFormulaTypedId, (compositionRow?.IsRecipeBase ?? false) && mode == DragDropTargetMode.On, isMovedViaDragDrop);
                }
            }

            // A ration formulated as a concentrate has its general constraint values recalculated
            // before the composition is rebuilt.
            if (Formula is Ration ration && ration.FormulateAsConcentrate)
            {
                await ExecuteSharedFunction<Formula>(SharedFunction.RationCalculateGeneralConstraintValues, Formula);
            }

            // The rebuild, the analysis refresh and the change marking below run whether the move
            // succeeded or not.
            await BuildComposition(compositionRow);

            //Ausnnahme da wir ja auch im anderen Composition Control umkopieren 
            if (dropCompositionContext != CompositionContext && BuildOtherComposition != null && IsConcentrateView)
            {
                await BuildOtherComposition();
            }

            await AnalysisChanged();
            foreach (CompositionRow row in list.OfType<CompositionRow>()) Controller.SetMaterialHasChanges(row.MaterialTypedId);

            if (result.Success)
            {
                // Each distinct source formula is resolved through GetSelfOrSubFormula and
                // reported once. After that the target formula is reported.
                var changedFormulas = arg.FormulaMaterialsArg.Materials.Select(x => x.MaterialParentFormulaTypedId).Distinct().Select(x => Formula.GetSelfOrSubFormula(x));
                var changedParentFormula = Formula.GetSelfOrSubFormula(arg.MoveToFormulaTypedId);
                foreach (var changedFormula in changedFormulas)
                {
                    Controller.OnMaterialConstraintEdited(changedFormula);
                }

                Controller.OnMaterialConstraintEdited(changedParentFormula);
            }
        }
        finally
        {
            // Released in finally, so a thrown exception cannot leave later moves waiting forever.
            _semaphoreCompositionManipulation.Release();
        }
    }
}
