/*
 * Handles price edits and availability toggles on formula composition rows, plus a few checks used
 * by composition actions. A price edit first tries to lock the sub-recipes behind the edited rows.
 * If the lock step cancels, the edited cells go back to their old values. Otherwise all new prices
 * go in one argument to a project API function or a shared function, chosen by _isUsedInProject,
 * and then screens, new-material state and product-only rows are refreshed. The availability
 * methods use the same project-or-shared dispatch.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.ManageSubRecipes;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel,
        IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler
		where TFormula : Formula
	{
        private async Task SetFormulaMaterialPrice(List<RowCellValue> rowCellValues, string fieldName)
        {
            // The using declaration keeps the request tracker open until the method ends, so it
            // covers both awaited backend calls.
            using var trackRequest = StartRequest($"{GetType().Name}.{nameof(SetFormulaMaterialPrice)}");

            if (EntityLockHelper.ShouldLockEntities(Formula, Permissions, IsViewMode))
            {
                // The inner ShouldLockEntities call repeats the outer one, so in effect only
                // recipe rows add lock info, each as its sub-formula's typed database id paired
                // with its Ts.
                var productDataLockInfo = rowCellValues
                    .Select(x => x.CurrentRow)
                    .Cast<CompositionRow>()
                    .Where(row => row.IsRecipe &&
                                  EntityLockHelper.ShouldLockEntities(Formula, Permissions, IsViewMode))
                    .Select(row =>
                    {
                        // The result is used without a null check, so every recipe row must
                        // resolve to a sub-formula of Formula.
                        var recipe = Formula.GetSubFormula(row.MaterialTypedId);
                        return (recipe.GetTypedDatabaseId(), recipe.Ts);
                    }).ToList();

                // Any result other than CancelCurrentAction lets the price change go through to
                // the backend below.
                var lockResult = await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(
                    EntityLockActionType.SettingOverlayPrice, productDataLockInfo, FormulaCompositionViewModel
                        .FormulaEditViewModel);

                // Return early and reset the changed values to their previous values.
                if (lockResult == LockResult.CancelCurrentAction)
                {
                    // Each edited cell is restored from OldCellValue, which must be null or a
                    // boxed double for the cast to succeed.
                    foreach (var rowCellValue in rowCellValues)
                    {
                        var row = (CompositionRow)rowCellValue.CurrentRow;

                        // fieldName picks which of the three price properties is rolled back; any
                        // other name leaves the row untouched.
                        switch (fieldName)
                        {
                            case nameof(CompositionRow.CompositionValue.VisualPrice):
                                row.CompositionValue.VisualPrice = (double?)rowCellValue.OldCellValue;
                                break;
                            case nameof(CompositionRow.CompositionValue.VisualPriceOnDM):
                                row.CompositionValue.VisualPriceOnDM = (double?)rowCellValue.OldCellValue;
                                break;
                            case nameof(CompositionRow.CompositionValue.VisualPriceOnPercentDM):
                                row.CompositionValue.VisualPriceOnPercentDM = (double?)rowCellValue.OldCellValue;
                                break;
                        }
                    }
                    
                    // No backend call, refresh or notification happens on a cancelled lock.
                    return;
                }
            }

            // One ValueArg per edited cell; all share the single fieldName, so one call updates
            // one price column.
            var materials = new List<FormulaSetMaterialPriceArg.ValueArg>();

            foreach (var x in rowCellValues)
            {
                var x1 = (CompositionRow)x.CurrentRow;

                double? value = (double?)x.CellValue;

                // A material is identified by parent formula, material id and concentrate flag, so
                // the same material under two sub-formulas gives two separate entries.
                var materialArgument = new FormulaMaterialArg(x1.ParentFormulaTypedId, x1.MaterialTypedId, x1.MaterialConstraint.IsConcentrate);
                
                materials.Add(new FormulaSetMaterialPriceArg.ValueArg
                {
                    FormulaMaterial = materialArgument,
                    VisualPrice = value
                });
            }

            // The AutomaticRunFinancialEquation flag travels with the price list inside one JSON
            // argument.
            var arg = new FormulaSetMaterialPriceArg(fieldName, materials, AutomaticRunFinancialEquation);

            // Both branches send the same argument; only the function family differs.
            if (_isUsedInProject)
                await ExecuteFunction(ApiFunction.FormulaSetMaterialPrice, Formula,
                    new FunctionArgument().WithJsonObject(arg));
            else
                await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetMaterialPrice, Formula,
                    new FunctionArgument().WithJsonObject(arg));

            // These refreshes run after the awaited call, so they come after the backend update.
            Controller.RefreshExtraInformationOnTop();
            Controller.RefreshPriceComparisonScreen();

            // Each edited row has its new-material state reset and then passes its prices to
            // matching product-only rows.
            foreach (RowCellValue val in rowCellValues)
            {
                var x1 = (CompositionRow)val.CurrentRow;

                ResetNewStateForNewlyAddedMaterial(x1);
                UpdateProductOnlyMaterialRowsPrices(x1);
            }
            
            // Every composition row, not only the edited ones, gets this change notification.
            Composition.ForEach(x => x.NotifyOfPropertyChange(nameof(SetFormulaMaterialPrice)));
        }

        /// <summary>
        /// Copies the three visual prices from the product's composition entry onto product-only
        /// rows that have the same material id. If no entry matches, or FormulaRelatedData or
        /// ProductData is null, those rows keep their current prices.
        /// </summary>
        private void UpdateProductOnlyMaterialRowsPrices(CompositionRow row)
        {
            // Matches the product-only rows that show the edited row's material.
            var productOnlyMaterialRows = Composition.Where(x =>
                x.MaterialTypedId == row.MaterialTypedId && x.IsProductOnlyMaterial);

            foreach (var productOnlyRow in productOnlyMaterialRows)
            {
                // Only the first product composition entry for the material is used.
                var productComposition = Formula.FormulaRelatedData?.ProductData?.ProductComposition.FirstOrDefault(x =>
                    x.MaterialTypedId == productOnlyRow.MaterialTypedId);

                if (productComposition is not null)
                {
                    productOnlyRow.CompositionValue.VisualPrice = productComposition.VisualPrice;
                    productOnlyRow.CompositionValue.VisualPriceOnDM = productComposition.VisualPriceOnDM;
                    productOnlyRow.CompositionValue.VisualPriceOnPercentDM = productComposition.VisualPriceOnPercentDM;
                }
            }
        }

        private bool CanEnzymeEvaluation(CompositionRow selectedItem)
        {
            // Allowed only while the composition state is unset or Free. A null selectedItem fails
            // the property pattern, and so does a product-only row.
            return (Formula?.CompositionStateName == null ||
                    Formula?.CompositionStateName == BestmixFormulaCompositionState.Free.Name) && selectedItem is {IsProductOnlyMaterial:false };
        }

        /// <summary>
        /// Builds one read-only field on the enzyme evaluation form, choosing the field type from
        /// the bound value: null gives a text field bound to Infeasible, anything else gives a
        /// numeric field with the formula's total-price unit as postfix.
        /// </summary>
        private void CreatePriceText(FormulaEnzymeEvaluationResult formulaEnzymeEvaluationResult, NorrorelFormContext<FormulaEnzymeEvaluationResult> ctx, NorrorelTranslateToken token, Expression<Func<FormulaEnzymeEvaluationResult, object>> valueBinding)
        {
            // The expression is compiled and invoked once per call just to test for null; the form
            // field itself binds to valueBinding.
            var selectedStringValue = valueBinding.Compile().Invoke(formulaEnzymeEvaluationResult);

            if (selectedStringValue == null)
            {
                var textboxEnzymeAdjust = ctx.AddFieldText(token, x => x.Infeasible, DisplayWidth.w150);

                textboxEnzymeAdjust.IsReadOnly = true;

                // One-way binding goes with the read-only state, so the text field only shows the
                // Infeasible value.
                textboxEnzymeAdjust.IsOneWayBinding = true;
            }
            else
            {
                var textboxEnzymeAdjust = ctx.AddFieldNumeric(token,
                    valueBinding, DisplayWidth.w150);

                textboxEnzymeAdjust.PostfixToken = Formula.VisualTotalPriceOnTop.UnitDescriptionOrNoDescription.AsToken();

                textboxEnzymeAdjust.IsReadOnly = true;

                // Shown with two decimals.
                textboxEnzymeAdjust.NumberOfDecimals = 2;
            }
        }

        private async Task SetMaterialUserAvailable(NorrorelObservableCollection<CompositionRow> selectedItems,
            bool userAvailable)
        {
            // A null or empty selection returns before any backend call.
            if (selectedItems.IsNullOrEmpty())
            {
                return;
            }

            // Rows failing CanChangeMaterialAvailability are dropped; if none remain, an empty
            // list is still sent.
            var materialUserAvailableArguments = selectedItems.Where(CanChangeMaterialAvailability).Select(x =>
                new FormulaSetMaterialUserAvailableArg(x.ParentFormulaTypedId, x.MaterialTypedId,
                    x.MaterialConstraint.IsConcentrate, userAvailable)).ToList();

            if (_isUsedInProject)
                await ExecuteFunction(ApiFunction.FormulaSetMaterialUserAvailable, Formula,
                    new FunctionArgument().WithJsonObject(materialUserAvailableArguments));
            else
                await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetMaterialUserAvailable,
                    Formula, new FunctionArgument().WithJsonObject(materialUserAvailableArguments));

            // New-material state is reset for every selected row, including those filtered out of
            // the argument.
            foreach (CompositionRow x in selectedItems)
            {
                ResetNewStateForNewlyAddedMaterial(x);
            }
                

        }

        private async Task SetMaterialsUserAvailable(bool userAvailable)
        {
            // Skips the backend call when every row already has the requested
            // AvailableForOptimizer value; an empty composition also returns here, because All is
            // true on an empty sequence.
            if (Composition.All(r => r.MaterialConstraint.AvailableForOptimizer == userAvailable))
                return;

            if (_isUsedInProject)
                await ExecuteFunction(ApiFunction.FormulaSetMaterialsUserAvailable, Formula,
                    new FunctionArgument().WithBool(userAvailable));
            else
                await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetMaterialsUserAvailable,
                    Formula, new FunctionArgument().WithBool(userAvailable));

            // Resets new-material state for all rows, since the call covers the whole formula.
            ResetNewStateForNewlyAddedMaterials();
        }


        private Task AnalysisChanged()
        {
            return Controller.RebindAnalysisAndApplyNutrientSelection();
        }

        /// <summary>
        /// Decides customer specificity from the common parent when the selection is non-empty, all
        /// rows share one ParentFormulaTypedId and all have a ParentHierarchicalKey; otherwise it
        /// falls back to Formula.CustomerId. -1 is treated as no customer.
        /// </summary>
        private bool IsParentFormulaCustomerSpecific(List<CompositionRow> selectedCompositionMaterials)
        {
            var patternMaterial = selectedCompositionMaterials.FirstOrDefault();

            if (patternMaterial != null && selectedCompositionMaterials.All(x =>
                    x.ParentFormulaTypedId == patternMaterial.ParentFormulaTypedId) &&
                selectedCompositionMaterials.All(x => x.ParentHierarchicalKey != null))
            {
                // The parent must appear as a composition row or First throws. A null Customer
                // gives null != -1, which is true.
                return Composition.First(x => x.MaterialTypedId == patternMaterial.ParentFormulaTypedId).Customer?.Id != -1;
            }

            return Formula.CustomerId != -1;
		}

        private static bool IsMergeAllowed(Formula mainFormula, List<NorrorelTypedId> parentFormulaTypedIds)
        {
            // Merging first needs the helper to accept the ids as same-level and not from the
            // product.
            if (FormulaManageSubRecipesSelectActionViewModel.CheckIfMaterialOnSameLevelAndNotFromProduct(parentFormulaTypedIds))
            {
                // Only the first parent id is looked up; merge is allowed when that formula holds
                // a recipe-base row whose Id is not -1.
                return mainFormula.GetSelfOrSubFormula(parentFormulaTypedIds.FirstOrDefault()).Composition.Any(x => x.IsRecipeBase && x.Id != -1);
            }

            return false;
        }

        private void ResetMixColumns()
        {
            // Clears the Mix flag on every composition row.
            Composition.ForEach(x => x.Mix = false);
        }
    }
}
