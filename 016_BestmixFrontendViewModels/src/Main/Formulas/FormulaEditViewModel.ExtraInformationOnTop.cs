/*
 * Manages the editable and read-only values shown above a formula in the edit screen: price lists,
 * costs, margin, weights, recipe parameters and forecast consumption.
 * InitializeEditableExtraInformationOnTop builds one editor per value. Each editor is bound to an
 * Entity property by name and to a callback, and is registered for disposal when the view closes.
 * Numeric callbacks convert the raw input with ToNullableDouble and pass it to the parameter view
 * model, a formula helper or a shared function; most then refresh the on-top information,
 * composition and analysis. The OnAfter handlers and refresh methods let other parts of the view
 * model push price list or product changes back into the composition, price comparison and
 * extra-information panels.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.ExtraInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula> :
        EditViewModelBase<TFormula>,
        IFormulaEditViewModel,
        ISharedFormula,
        IFormulaCompositionViewModelConductor<TFormula>
        where TFormula : Domain.DomainObjects.Formulas.Formula
{
        /// <summary>
        /// Loads customer-specific parameter values into the formula through a shared function. It
        /// then marks the definition as changed and requests automatic equations before redrawing
        /// the extra information.
        /// </summary>
        private async Task LoadCustomerParameterValues()
        {
                // When the formula has no customer-value functions, the method returns at once:
                // nothing is loaded, nothing is marked dirty and no equation run is requested.
                if (!HasFunctionCustomerValues)
                {
                        return;
                }

                await this.ExecuteSharedFunction(SharedFunction.LoadCustomerParameterValues, Entity);

                // The dirty flag and the equation request are set only after the shared function
                // has completed, so they follow the loaded values rather than the previous ones.
                Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.DefinitionChange);
                AutomaticEquationsNeedToRun = true;
                RefreshExtraInformation();
        }

        /// <summary>
        /// Reacts to a price list edit in a fixed order. The on-top price list names are recomputed
        /// first, then the composition is rebuilt if one exists, and only then are the extra
        /// information and price comparison refreshed, so both read the rebuilt composition.
        /// </summary>
        internal async Task OnAfterPricelistEdited()
        {
                SetPricelistExtraInformationOnTop();

                if (FormulaCompositionViewModel is not null)
                {
                        await FormulaCompositionViewModel.BuildComposition(false);
                }

                RefreshExtraInformation();
                RefreshPriceComparisonData();
        }

        internal async Task OnAfterMaterialPriceListEdited()
        {
                // Only the recipe packaging sets view model reacts to material price list changes;
                // for any other packaging view model, or none, the call does nothing.
                if (FormulaPackagingSetsViewModel is RecipePackagingSetsViewModel rpsvm)
                {
                        await rpsvm.OnAfterMaterialPriceListEdited();
                }
        }

        /// <summary>
        /// Rebuilds the composition after the active product master changes. Returns without doing
        /// anything when no composition view model exists yet.
        /// </summary>
        internal async Task FormulaSetActiveProductProductMaster()
        {
                if (FormulaCompositionViewModel is null) return;
                await FormulaCompositionViewModel.BuildComposition(false);
        }

        /// <summary>
        /// Does nothing when the extra information view model has not been created.
        /// </summary>
        internal void RefreshExtraInformation()
        {
                ExtraInformationViewModel?.RefreshData();
        }

        /// <summary>
        /// Fills the display text of both price list fields. The plain price list field shows the
        /// ingredient price list description, or null when no ingredient price list id is set.
        /// </summary>
        internal void SetPricelistExtraInformationOnTop()
        {
                Entity.PricelistOnTop.VisualValue = (Entity.IngredientPricelistId is null) ? null : (Entity.IngredientPricelist)?.DescriptionOrNoDescription;
                // For non-ration formulas this cast yields null, so the concentrate field falls
                // back to the ingredient price list. Example: a ration with no concentrate id but
                // an ingredient id shows the ingredient price list description; with neither id
                // set it shows null.
                Ration? ration = Entity as Ration;
                // The id check and the description each have their own fallback. If a concentrate
                // id is set but its price list object is null, the ingredient price list
                // description is shown instead.
                Entity.ConcentratePricelistOnTop.VisualValue = (ration?.ConcentrateIngredientPricelistId ?? Entity.IngredientPricelistId) is not null
                    ? (ration?.ConcentrateIngredientPricelist?.DescriptionOrNoDescription ?? Entity.IngredientPricelist?.DescriptionOrNoDescription)
                    : null;
        }

        /// <summary>
        /// Shows this formula's consumption forecast from the overview forecast list selected in
        /// Wds, converted from base units into the configured unit system.
        /// </summary>
        private async Task SetForecastValueExtraInformationOnTop()
        {
                var fcId = Wds.OverviewForecastListId;
                // With no overview forecast list, or without read permission on it in the list
                // cache, the method ends and leaves the current forecast display value unchanged.
                if (fcId != null && ApiClient.ListObjectCache.Get<ListForecastList>(fcId.Value)
                            .HasReadPermission)
                {
                        // The converter is given every cached unit together with the unit system
                        // and the consumption weight unit from Wds.
                        var units = SharedBusinessServices.ListObjectCache.Get<ListUnit>().ToList();
                        UnitConverterConsumption unitConverterConsumption = new(Wds.UnitSystem, Wds.ConsumptionWeightUnitId, units);
                        // Single() requires the API to return exactly one list for the one
                        // requested id, and throws otherwise. FirstOrDefault yields null when the
                        // list has no value for this formula's id.
                        var forecastValue = (await SharedBusinessServices.ExecuteFunction<List<ForecastList>>(
                            ApiFunction.GetForecastListsByIds,
                            new FunctionArgument().WithIntList([fcId.Value])))
                            .Single()
                            .ForecastValues
                            .FirstOrDefault(x => x.FormulaId == Entity.Id);

                        // When no forecast entry matches the formula, null is passed to the
                        // converter.
                        Entity.ForecastValueOnTop.VisualValue = unitConverterConsumption.ConvertValueFromBaseToUnitSystem(forecastValue?.Value);
                }
        }

        /// <summary>
        /// Creates the editors behind the on-top fields. The price lists and the filter are fetched
        /// once and shared by the ingredient and concentrate price list editors.
        /// </summary>
        private async Task InitializeEditableExtraInformationOnTop()
        {
                var pricelistsWithFilter = await ApiClient.GetListObjects<ListIngredientPricelist>();
                // The filter is built from the entity before any editor exists, so both price list
                // lookups apply the same fixed filter.
                var pricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity, true);

                // Each editor is passed to DisposeOnClose right after it is created, tying its
                // lifetime to the view. Any new editor added here needs the same pairing.
                Entity.VisualBatchWeightOnTop.EditableExtraInformation = CreateEditableBatchWeight();
                DisposeOnClose(Entity.VisualBatchWeightOnTop.EditableExtraInformation);
                Entity.PricelistOnTop.EditableExtraInformation = CreateEditablePricelist(pricelistsWithFilter, pricelistFilter);
                DisposeOnClose(Entity.PricelistOnTop.EditableExtraInformation);
                Entity.VisualProductionCostOnTop.EditableExtraInformation = CreateEditableProductionCost();
                DisposeOnClose(Entity.VisualProductionCostOnTop.EditableExtraInformation);
                Entity.VisualAddedCostOnTop.EditableExtraInformation = CreateEditableAddedCost();
                DisposeOnClose(Entity.VisualAddedCostOnTop.EditableExtraInformation);
                Entity.VisualMarginOnTop.EditableExtraInformation = CreateEditableMargin();
                DisposeOnClose(Entity.VisualMarginOnTop.EditableExtraInformation);

                // Recipe and Ration are tested with separate ifs. The editors above apply to every
                // formula type, and each branch adds only its own editors.
                if (Entity is Recipe r)
                {
                        // A recipe gets the total weight editor only when its composition is
                        // absolute.
                        if (Entity.HasAbsoluteComposition)
                        {
                                r.VisualTotalWeightOnTop.EditableExtraInformation = CreateEditableTotalWeight();
                                DisposeOnClose(Entity.VisualTotalWeightOnTop.EditableExtraInformation);
                        }
                        r.VisualInclusionRateOnTop.EditableExtraInformation = CreateEditableInclusionRate();
                        DisposeOnClose(Entity.VisualInclusionRateOnTop.EditableExtraInformation);
                        r.VisualEvaporationOnTop.EditableExtraInformation = CreateEditableEvaporation();
                        DisposeOnClose(Entity.VisualEvaporationOnTop.EditableExtraInformation);
                        r.VisualEvaporationTillOnTop.EditableExtraInformation = CreateEditableEvaporationTill();
                        DisposeOnClose(Entity.VisualEvaporationTillOnTop.EditableExtraInformation);
                        r.UseSwingConstraintsOnTop.EditableExtraInformation = CreateEditableUseSwingConstraints();
                        DisposeOnClose(Entity.UseSwingConstraintsOnTop.EditableExtraInformation);
                        r.AllowManualAnalysisOnTop.EditableExtraInformation = CreateEditableAllowManualAnalysis();
                        DisposeOnClose(r.AllowManualAnalysisOnTop.EditableExtraInformation);

                        // Density is editable only for liquid recipes.
                        if (Entity.LiquidRecipe)
                        {
                                Entity.VisualDensityOnTop.EditableExtraInformation = CreateEditableDensity();
                                DisposeOnClose(Entity.VisualDensityOnTop.EditableExtraInformation);
                        }
                }

                // For a ration, total weight is always editable, regardless of absolute
                // composition. The branch also adds editors for dry matter weight, the concentrate
                // price list and the concentrate added cost.
                if (Entity is Ration r1)
                {
                        Entity.VisualTotalWeightOnTop.EditableExtraInformation = CreateEditableTotalWeight();
                        DisposeOnClose(Entity.VisualTotalWeightOnTop.EditableExtraInformation);
                        r1.VisualTotalWeightDMOnTop.EditableExtraInformation = CreateEditableTotalWeightDM();
                        DisposeOnClose(r1.VisualTotalWeightDMOnTop.EditableExtraInformation);
                        Entity.ConcentratePricelistOnTop.EditableExtraInformation = CreateEditableConcentratePricelist(pricelistsWithFilter, pricelistFilter);
                        DisposeOnClose(Entity.ConcentratePricelistOnTop.EditableExtraInformation);
                        Entity.VisualAddedCostConcentrateOnTop.EditableExtraInformation = CreateEditableAddedCostConcentrate();
                        DisposeOnClose(Entity.VisualAddedCostConcentrateOnTop.EditableExtraInformation);
                }
        }

        /// <summary>
        /// Batch weight edits go to the parameter view model after the raw editor value is
        /// converted to a nullable double.
        /// </summary>
        private IEditableExtraInformation CreateEditableBatchWeight()
        {
                Func<object?, Task> valueChanged = x => FormulaParameterViewModel.SetBatchWeight(x.ToNullableDouble());
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualBatchWeight), valueChanged);
        }

        /// <summary>
        /// Same pattern as batch weight, routed to the parameter view model's density setter.
        /// </summary>
        private IEditableExtraInformation CreateEditableDensity()
        {
                Func<object?, Task> valueChanged = x => FormulaParameterViewModel.SetDensity(x.ToNullableDouble());
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualDensity), valueChanged);
        }

        /// <summary>
        /// Production cost, added cost, concentrate added cost and margin each route through their
        /// matching Set…OnTop method, which runs a shared function and then refreshes.
        /// </summary>
        private IEditableExtraInformation CreateEditableProductionCost()
        {
                Func<object?, Task> valueChanged = x => SetProductionCostOnTop(x.ToNullableDouble());
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualProductionCost), valueChanged);
        }

        private IEditableExtraInformation CreateEditableAddedCost()
        {
                Func<object?, Task> valueChanged = x => SetAddedCostOnTop(x.ToNullableDouble());
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualAddedCost), valueChanged);
        }

        private IEditableExtraInformation CreateEditableAddedCostConcentrate()
        {
                Func<object?, Task> valueChanged = x => SetAddedCostConcentrateOnTop(x.ToNullableDouble());
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualAddedCostConcentrate), valueChanged);
        }

        private IEditableExtraInformation CreateEditableMargin()
        {
                Func<object?, Task> valueChanged = x => SetMarginOnTop(x.ToNullableDouble());
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualMargin), valueChanged);
        }

        /// <summary>
        /// The recipe check runs inside the callback, so creating the editor never fails. An edit
        /// throws InvalidOperationException when the parameter view model is not a
        /// RecipeParameterViewModel.
        /// </summary>
        private IEditableExtraInformation CreateEditableInclusionRate()
        {
                Func<object?, Task> valueChanged = x =>
                {
                        if (FormulaParameterViewModel is not RecipeParameterViewModel g)
                        {
                                throw new InvalidOperationException(
                                        "Can only set inclusion rate on a recipe.");
                        }

                        return g.SetInclusionRate(x.ToNullableDouble());
                };
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualInclusionRate), valueChanged);
        }

        /// <summary>
        /// Evaporation follows the inclusion-rate pattern, including the exception raised at edit
        /// time.
        /// </summary>
        private IEditableExtraInformation CreateEditableEvaporation()
        {
                Func<object?, Task> valueChanged = x =>
                {
                        if (FormulaParameterViewModel is not RecipeParameterViewModel g)
                        {
                                throw new InvalidOperationException(
                                        "Can only set evaporation on a recipe.");
                        }

                        return g.SetEvaporation(x.ToNullableDouble());
                };
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualEvaporation), valueChanged);
        }

        /// <summary>
        /// Evaporation-till follows the same pattern and has the same edit-time type check.
        /// </summary>
        private IEditableExtraInformation CreateEditableEvaporationTill()
        {
                Func<object?, Task> valueChanged = x =>
                {
                        if (FormulaParameterViewModel is not RecipeParameterViewModel g)
                        {
                                throw new InvalidOperationException(
                                        "Can only set evaporation till on a recipe.");
                        }

                        return g.SetEvaporationTill(x.ToNullableDouble());
                };
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualEvaporationTill), valueChanged);
        }

        /// <summary>
        /// Total weight is set through the formula helper using the current solver optimization
        /// type. The returned result is processed first, and only then are the on-top values,
        /// composition and analysis refreshed.
        /// </summary>
        private IEditableExtraInformation CreateEditableTotalWeight()
        {
                Func<object?, Task> valueChanged = async x =>
                {
                       var result = await FormulaViewModelHelper. SetTotalWeight(x.ToNullableDouble(), _solverModelOptimizationType);

                       await OnAfterExecutedFormulaFunction(result);
                       await RefreshInformationOnTopCompositionAndAnalysis(false);
                };
                return new EditableNumericExtraInformation(Entity, nameof(Entity.VisualTotalWeight), valueChanged);
        }

        /// <summary>
        /// Dry matter total weight follows the total weight flow, but calls the helper without an
        /// optimization type and binds to the Ration property name.
        /// </summary>
        private IEditableExtraInformation CreateEditableTotalWeightDM()
        {
                Func<object?, Task> valueChanged = async x =>
                {
                        var result = await FormulaViewModelHelper.SetTotalWeightDM(x.ToNullableDouble());

                        await OnAfterExecutedFormulaFunction(result);
                        await RefreshInformationOnTopCompositionAndAnalysis(false);
                };
                return new EditableNumericExtraInformation(Entity, nameof(Ration.VisualTotalWeightDM), valueChanged);
        }

        /// <summary>
        /// Builds a standalone lookup over the preloaded price lists. It displays
        /// DescriptionOrNoDescription, hides values and entries blocked by permissions, and applies
        /// the shared fixed filter.
        /// </summary>
        private IEditableExtraInformation CreateEditablePricelist(IList<ListIngredientPricelist> availablePricelists,
                                                                  NorrorelFilter<ListIngredientPricelist>? pricelistFilter)
        {
                var context = GridContextBuilder.CreateLookupEditContext(availablePricelists,
                                                                         null,
                                                                         null,
                                                                         null);
                context.LookupDisplayMember = nameof(ListIngredientPricelist.DescriptionOrNoDescription);
                context.HideLookupEditValueWhenNoPermission = true;
                context.HideEntitiesBlockedBySecurity = true;
                context.FixedFilter = pricelistFilter;
                context.IsUsedInStandaloneLookupEdit = true;
                // The same delegate is given to the lookup context and to the editor, so a
                // selection reaches RefreshFormulaPrice through whichever of them raises it.
                Func<object?, Task> selectedItemChanged = async x =>
                {
                        await RefreshFormulaPrice(x);
                };
                context.SelectedItemChanged = selectedItemChanged;

                return
                        new EditableLookupExtraInformation(Entity, nameof(Entity.IngredientPricelist), selectedItemChanged,
                                                           context, false);
        }

        /// <summary>
        /// Set up identically to the ingredient price list lookup, but bound to
        /// Ration.ConcentrateIngredientPricelist. A selection refreshes item prices and dosages
        /// instead of the formula price.
        /// </summary>
        private IEditableExtraInformation CreateEditableConcentratePricelist(IList<ListIngredientPricelist> availablePricelists,
                                                                  NorrorelFilter<ListIngredientPricelist>? pricelistFilter)
        {
                var context = GridContextBuilder.CreateLookupEditContext(availablePricelists,
                                                                         null,
                                                                         null,
                                                                         null);
                context.LookupDisplayMember = nameof(ListIngredientPricelist.DescriptionOrNoDescription);
                context.HideLookupEditValueWhenNoPermission = true;
                context.HideEntitiesBlockedBySecurity = true;
                context.FixedFilter = pricelistFilter;
                context.IsUsedInStandaloneLookupEdit = true;
                Func<object?, Task> selectedItemChanged = async x =>
                {
                        await RefreshItemPriceAndDosage(x);
                };
                context.SelectedItemChanged = selectedItemChanged;

                return
                        new EditableLookupExtraInformation(Entity, nameof(Ration.ConcentrateIngredientPricelist), selectedItemChanged,
                                                           context, false);
        }

        /// <summary>
        /// Writes the checkbox value to the entity directly, then notifies the swing helper if one
        /// exists. The work is synchronous, so a completed task is returned.
        /// </summary>
        private IEditableExtraInformation CreateEditableUseSwingConstraints()
        {
                return new EditableCheckBoxExtraInformation(Entity, nameof(Entity.SwingUseConstraints),
                                                            x =>
                                                            {
                                                                    Entity.SwingUseConstraints = x.ToBool();
                                                                    RecipeSwingHelper?.PublishSwingUseConstraintsChanged();
                                                                    return Task.CompletedTask;
                                                            });
        }
        
        /// <summary>
        /// nameof is resolved at compile time, so the binding name is valid even when the cast
        /// leaves recipe null. The value is forwarded only when the parameter view model is a
        /// RecipeParameterViewModel.
        /// </summary>
        private IEditableExtraInformation CreateEditableAllowManualAnalysis()
        {
                var recipe = Entity as Recipe;
                return new EditableCheckBoxExtraInformation(Entity, nameof(recipe.AllowManualAnalysis),
                                                            x =>
                                                            {
                                                                    var value = x.ToBool();
                                                                    return (FormulaParameterViewModel as RecipeParameterViewModel)?
                                                                            .SetAllowManualAnalysis(value);
                                                            });
        }

        /// <summary>
        /// Sends the new production cost and the AutomaticRunFinancialEquation flag to a shared
        /// function. The on-top values, composition and analysis are refreshed only after that call
        /// completes.
        /// </summary>
        public async Task SetProductionCostOnTop(double? arg)
        {
                await this.ExecuteSharedFunction(SharedFunction.FormulaSetProductionCost, Entity,
                                    new FunctionArgument ()
                                            .WithDouble(arg)
                                            .WithBool(AutomaticRunFinancialEquation));
                await RefreshInformationOnTopCompositionAndAnalysis(false);
        }

        /// <summary>
        /// Same flow as production cost, applied to the margin.
        /// </summary>
        public async Task SetMarginOnTop(double? arg)
        {
                await this.ExecuteSharedFunction(SharedFunction.FormulaSetMargin, Entity,
                                    new FunctionArgument ()
                                            .WithDouble(arg)
                                            .WithBool(AutomaticRunFinancialEquation));

                await RefreshInformationOnTopCompositionAndAnalysis(false);
        }

        /// <summary>
        /// Same flow as production cost, applied to the added cost.
        /// </summary>
        public async Task SetAddedCostOnTop(double? arg)
        {
                await   this.ExecuteSharedFunction(SharedFunction.FormulaSetAddedCost, Entity,
                                    new FunctionArgument ()
                                            .WithDouble(arg)
                                            .WithBool(AutomaticRunFinancialEquation));

                await RefreshInformationOnTopCompositionAndAnalysis(false);
        }

        /// <summary>
        /// Same flow as production cost, applied to the concentrate added cost; in this code only
        /// the ration editor calls it.
        /// </summary>
        public async Task SetAddedCostConcentrateOnTop(double? arg)
        {
                await this.ExecuteSharedFunction(SharedFunction.FormulaSetAddedCostConcentrate, Entity,
                                    new FunctionArgument ()
                                            .WithDouble(arg)
                                            .WithBool(AutomaticRunFinancialEquation));

                await RefreshInformationOnTopCompositionAndAnalysis(false);
        }

        #region Optimize

        /// <summary>
        /// Both buttons go through Optimize and differ only in the optimization type passed. The
        /// standard handler is virtual, so derived formula view models can override it.
        /// </summary>
        public virtual Task OnOptimizeClicked() => Optimize(OptimizationType.Standard);
        public Task OnRootOptimizationClicked() => Optimize(OptimizationType.Root);

        #endregion
}
