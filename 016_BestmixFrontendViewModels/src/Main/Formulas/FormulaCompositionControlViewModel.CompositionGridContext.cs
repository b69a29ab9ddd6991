/*
 * Drives the composition grid of the formula view model. ApplyCompositionFilters turns the
 * material-view and availability selections into a row filter, and BuildCompositionGridContext
 * applies it before the grid fields are added. The cell-edit callbacks turn an edited row into a
 * shared-function or API-function call against Formula; the own-material callback works locally
 * through _ownMaterialsHelper and the linked rows instead. DetermineCurrentEmptyStateCallback
 * picks the grid's empty state from access and the active filters. The set of site-assigned
 * ingredient ids is filled once and then cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.DynamicQueries;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Jaldatia.Shared;
using Caliburn.Micro;
using Newtonsoft.Json;
using NorrorelTranslateToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler where TFormula : Formula
    {
        #region internal

        /// <summary>
        /// Once _cachedSetOfAssignedIngredients is set, later calls return that same set unchanged,
        /// whatever siteId they pass.
        /// </summary>
        private async Task<HashSet<int>> CacheListOfAssignedIngredients(int siteId)
        {
            if (_cachedSetOfAssignedIngredients == null)
            {
                // A siteId of -1, or no active site-filter feature, yields an empty set rather
                // than a lookup.
                if (siteId != -1 && FilterHelper.HasFilterOnSiteFeature())
                {
                    // Ids already held in IngredientIdsAssignedToSite are used first, so the
                    // server is only called when they are absent.
                    if (IngredientIdsAssignedToSite != null)
                    {
                        _cachedSetOfAssignedIngredients = IngredientIdsAssignedToSite.ToHashSet();
                    }
                    else
                    {
                        var fr = await ExecuteFunction(ApiFunction.GetIngredientsAssignedToSite, new Site(), new FunctionArgument().WithInt(siteId));
                        // The server answers with a JSON list of ints; turning it into a HashSet
                        // collapses any duplicate ids.
                        _cachedSetOfAssignedIngredients = fr.Result.Json.FromJson<List<int>>().ToHashSet();
                    }
                }
                else
                {
                    _cachedSetOfAssignedIngredients = new HashSet<int>();
                }
            }
            return _cachedSetOfAssignedIngredients;
        }

        #endregion Internal

        public NorrorelFilter<FormulaListRecipeWrapper> FilterRecipes(Formula formula)
        {
            return CommonFilters.CreateBaseAndSpecificCustomerFilter<FormulaListRecipeWrapper>(FormulaForFilter(formula), true);
        }

        #region CompositionFilterToolTip

        private NorrorelTranslateToken _compositionFilterToolTip;
        public NorrorelTranslateToken CompositionFilterToolTip
        {
            get { return _compositionFilterToolTip; }
            set
            {
                // Assigning the same token again raises no PropertyChanged, so bindings are not
                // refreshed for nothing.
                if (Equals(_compositionFilterToolTip, value))
                {
                    return;
                }

                _compositionFilterToolTip = value;
                OnPropertyChanged(nameof(CompositionFilterToolTip));
            }
        }

        #endregion CompositionFilterToolTip

        /// <summary>
        /// Only each list object's Id is used; the wrapper built from it supplies CustomerId,
        /// SiteId, Site and Code for sorting.
        /// </summary>
        public async Task<List<FormulaListProductMasterWrapper>> GetFormulaListProductMasterWrappers()
        {
            var productMasters = await ApiClient.GetListObjects<ListProductMaster>();
            // Ordering a bool descending puts true first, and ascending puts false first. So
            // customer-specific masters come first, then those on the formula's own site, then
            // others by site description and code. Example: a master with CustomerId 5 on another
            // site sorts before one with CustomerId -1 on the formula's site.
            List<FormulaListProductMasterWrapper> result = productMasters
                .Select(r => new FormulaListProductMasterWrapper(r.Id))
                .OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.SiteId != Formula.SiteId)
                .ThenBy(x => x.Site.DescriptionOrNoDescription)
                .ThenBy(x => x.Code)
                .ToList();
            return result;
        }

        public NorrorelFilter<FormulaListProductMasterWrapper> FilterProductMasters(Formula formula)
        {
            return CommonFilters.CreateBaseAndSpecificCustomerFilter<FormulaListProductMasterWrapper>(FormulaForFilter(formula), true);
        }

        /// <summary>
        /// Walks up ParentHierarchicalKey recursively, so a row counts as available only if it and
        /// every ancestor row are ActualAvailable. Single throws unless exactly one row in
        /// Composition has the parent key.
        /// </summary>
        private bool RowAndParentsAreAvailable(CompositionRow row)
        {
            // Example: an available material under an unavailable sub-formula row returns false,
            // because the parent's check fails first.
            if (row.ParentHierarchicalKey != null)
            {
                var parent = Composition.Single(x => x.HierarchicalKey == row.ParentHierarchicalKey);
                return RowAndParentsAreAvailable(parent) && row.MaterialConstraint.ActualAvailable;
            }

            return row.MaterialConstraint.ActualAvailable;
        }

        private void ApplyCompositionFilters()
        {
            var filter = new NorrorelFilter<CompositionRow>();
            // A material view other than InComposition or Rejected adds no field to this filter.
            if (MaterialViewName == BestmixRecipeFilterMaterials.InComposition.Name)
            {
                filter.AddFilterField(x => x.CompositionValue.InComposition, NorrorelFilterOperator.Equal, true);
                // InComposition keeps rows where either the formula's or the product's composition
                // value is in the composition.
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.ProductCompositionValue.InComposition, NorrorelFilterOperator.Equal, true);
            }
            else if (MaterialViewName == BestmixRecipeFilterMaterials.Rejected.Name)
            {
                filter.AddFilterField(x => x.CompositionValue.Rejected, NorrorelFilterOperator.Equal, true);
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.ProductCompositionValue.Rejected, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.After);
                // The Rejected case joins three conditions, using parenthesis modes to group them.
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.ProductCompositionValue, NorrorelFilterOperator.NotNull, null, NorrorelFilterFieldParenthesisMode.Before);
            }

            var materialAvailablityFilter = new NorrorelFilter<CompositionRow>();
            if (MaterialAvailabilityName == BestmixFormulaViewAvailability.Available.Name)
            {
                // The recursive availability check cannot be expressed as a filter field, so its
                // result is stored on each row first. It must be recomputed by calling this method
                // again whenever availability changes. A null Composition is skipped.
                Composition?.ForEach(row => { row.CurrentRowAndParentsAreAvailable = RowAndParentsAreAvailable(row); });

                materialAvailablityFilter.AddFilterField(x => x.CurrentRowAndParentsAreAvailable, NorrorelFilterOperator.Equal, true);
            }

            // Both filters are joined with And, so a row must pass the material view and the
            // availability selection.
            CompositionFilter = new NorrorelFilter<CompositionRow>(NorrorelBooleanOperator.And, filter, materialAvailablityFilter);
        }

        public async Task BuildCompositionGridContext()
        {
            using var request = StartRequest($"{GetType().Name}.{nameof(BuildCompositionGridContext)}");
            // The filter is set before the grid fields are added, so the context is published with
            // the current CompositionFilter.
            ApplyCompositionFilters();

            // The grid fields are added by InitializeAddGridFieldsAsync, which publishes the finished
            // context through CompositionContext.
            await InitializeAddGridFieldsAsync();
        }

        private async Task LimitTypeChanged(CompositionRow row, ListLimitType type)
        {
            // The limit type is set through FormulaSetMaterialLimitType (ResetOrSetLimitType).
            await ResetOrSetLimitType(type, row);
        }

        private async Task ScrapValuesChanged(List<RowCellValue> args)
        {
            // All edited scrap values go to FormulaSetMaterialScrapValue in one call; a cleared cell
            // sends no scrap value.
            var items = args.Where(x => x.CurrentRow is CompositionRow).Select(x => new FormulaSetMaterialScrapValueItemArg
            {
                MaterialTypedId = ((CompositionRow)x.CurrentRow).MaterialTypedId,
                ParentFormulaTypedId = ((CompositionRow)x.CurrentRow).ParentFormulaTypedId,
                VisualScrapValue = x.CellValue as double?
            }).ToList();
            // Cells whose row is not a CompositionRow are dropped before the items are built, so
            // the casts inside the Select cannot fail.
            await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetMaterialScrapValue, Formula, new FormulaSetMaterialScrapValueArg(items));
        }

        private async Task RemarkValueChanged(RowCellValue arg)
        {
            var oldValue = (string)arg.OldCellValue;
            var newValue = (string)arg.CellValue;

            // The call is skipped while the formula is used in a project, and also when the text
            // did not change. Example: "a" edited back to "a" sends nothing. A cleared cell passes
            // null as the new remark.
            if (!_isUsedInProject && oldValue != newValue)
            {
                var compositionRow = (CompositionRow)arg.CurrentRow;
                var argument = new FormulaSetCompositionRemarkValueArg(compositionRow.MaterialTypedId, compositionRow.ParentFormulaTypedId, newValue);
                await ExecuteSharedFunction(SharedFunction.FormulaSetCompositionRemarkValue, Formula, argument);
            }
        }

        private async Task SetBalanceValue(RowCellValue arg)
        {
            var boolValue = (bool)arg.CellValue;
            var compositionRow = (CompositionRow)arg.CurrentRow;
            // The checkbox state is sent as the int 1 or 0, alongside the material's typed id and
            // a fixed false.
            await ExecuteSharedFunction(SharedFunction.FormulaSetBalance, Formula, new FunctionArgument().WithTypedId(compositionRow.MaterialTypedId).WithBool(false).WithInt(boolValue ? 1 : 0));
        }

        public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            // While the manager holds its current state, or there is no context, nothing is
            // changed.
            if (ctx == null || ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            // Blocked takes precedence: a project-selected formula without read access never shows
            // NoResults or Empty.
            if (_hasProjectSelectedFormula && !HasAccessRead)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            }
            else if (gridFiltersActive || MaterialViewName != BestmixRecipeFilterMaterials.All.Name || MaterialAvailabilityName != BestmixFormulaViewAvailability.All.Name)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }

        public void SetHasProjectSelectedFormula(FormulaProjectFormula arg)
        {
            // A null argument or a null Formula on it both clear the flag.
            _hasProjectSelectedFormula = arg?.Formula != null;
        }

        /// <summary>
        /// The order is: the helper entry for the edited row, then the linked rows, then the
        /// concentrate composition refresh, so that refresh sees every updated row.
        /// </summary>
        private Task OnIsOwnMaterialEdited(RowCellValue arg)
        {
            var compositionRow = (CompositionRow)arg.CurrentRow;
            var valueTuple = (compositionRow.MaterialTypedId, compositionRow.ParentFormulaTypedId);
            _ownMaterialsHelper.UpdateOwnMaterial(valueTuple, compositionRow.IsOwnMaterial);
            UpdateOwnMaterialLinkedRows(compositionRow);
            FormulaCompositionViewModel.RefreshConcentrateCompositionForOwnMaterials(CompositionViewName, _isConcentrate, compositionRow);
            return Task.CompletedTask;
        }

        public void UpdateOwnMaterialLinkedRows(CompositionRow updatedRow)
        {
            // Rows of the same material whose parent formula belongs to the same customer share
            // the own-material state of the edited row.
            var customerOfUpdatedRow = Formula.GetSelfOrSubFormula(updatedRow.ParentFormulaTypedId).CustomerId;

            // Only rows with an equal MaterialTypedId are visited, never the edited row itself.
            foreach (var row in Composition.Where(o => o != updatedRow && Equals(o.MaterialTypedId, updatedRow.MaterialTypedId)).Except([updatedRow]))
            {
                var rowParentFormula = Formula.GetSelfOrSubFormula(row.ParentFormulaTypedId);
                // Example: material M under two sub-formulas of customer 7 takes the edited value
                // in both; under a sub-formula of customer 8 it keeps its own.
                if (rowParentFormula.CustomerId == customerOfUpdatedRow)
                {
                    row.IsOwnMaterial = updatedRow.IsOwnMaterial;
                    // The helper entry is keyed by the linked row's own parent formula, so each
                    // (material, parent) pair is stored separately.
                    _ownMaterialsHelper.UpdateOwnMaterial((updatedRow.MaterialTypedId, rowParentFormula.GetTypedId()), updatedRow.IsOwnMaterial);
                }
            }
        }

        public List<(int ingredientId, bool value)> GetCustomerOwnMaterialValuesWithIds()
        {
            // Returns null when no own-materials helper exists.
            return _ownMaterialsHelper?.GetCustomerOwnMaterialValuesWithIds();
        }

        /// <summary>
        /// Raising these four notifications makes bindings re-read the access properties after each
        /// selection change; the selected rows are then recoloured.
        /// </summary>
        private Task SelectedItemsChanged(IList<CompositionRow> arg)
        {
            NotifyOfPropertyChange(nameof(HasAccessEditMaterial));
            NotifyOfPropertyChange(nameof(HasAccessEditIngredientOverlay));
            NotifyOfPropertyChange(nameof(HasAccessRead));
            NotifyOfPropertyChange(nameof(HasAccessUpdate));
            SetCompositionRowColors(arg);
            return Task.CompletedTask;
        }

        private async Task SetVisualRoundedWeight(List<RowCellValue> rowCellValues)
        {
            using var request = StartRequest($"{GetType().Name}.{nameof(SetVisualRoundedWeight)}");
            // A cleared cell casts to a null weight, and it is passed on as null.
            var rowsToSet = rowCellValues.Select(rowCellValue => ((CompositionRow)rowCellValue.CurrentRow, (double?)rowCellValue.CellValue)).ToList();
            await Controller.SetVisualRoundedWeight(rowsToSet);

            // Refresh the related rows as there can be linked weights by ratio etc
            Composition.ForEach(x => x.Notify());
            // Analysis is recalculated only after every row has been notified of the new weights.
            await AnalysisChanged();

            // Update the extra row
            if (Formula is Ration formula && formula.FormulateAsConcentrate)
            {
                await ExecuteSharedFunction(SharedFunction.RationCalculateGeneralConstraintValues, Formula, null);
            }
            // For a ration formulated as a concentrate, the general constraint values are
            // recalculated before the extra row on top is refreshed.
            Controller.RefreshExtraInformationOnTop();

            // Update the charts
            if (Parent is IFormulaHandleNutritionalInfo formulaHandleNutritionalInfo)
            {
                await formulaHandleNutritionalInfo.RefreshNutritionalInfoCharts();
            }

            // Only the edited rows lose their new-material state and are marked as changed; rows
            // refreshed through links are not.
            foreach (var valueTuple in rowsToSet)
            {
                var compositionRow = valueTuple.Item1;
                ResetNewStateForNewlyAddedMaterial(compositionRow);
                Controller.SetMaterialHasChanges(compositionRow.MaterialTypedId);
            }
        }

        /// <summary>
        /// True only for an ingredient that is top-level or not fixed, and only when no dimension
        /// is loaded for the formula. Example: a fixed ingredient inside a sub-formula gives false.
        /// The cast throws if Formula is not a RecipeBase.
        /// </summary>
        private bool CanHaveDosingPlacesAssigned(CompositionRow compositionRow)
        {
            if (compositionRow.IsIngredient)
            {
                if (compositionRow.IsTopLevel || !compositionRow.IsFixedMaterial)
                {
                    if (DosingPlaceHelper.NoDimensionLoaded((RecipeBase)Formula))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private RecipeBase GetParentRecipeAsRecipeBase(CompositionRow compositionRow)
        {
            // A top-level row belongs to TopLevelFormula itself; any other row's recipe is looked
            // up as the sub-formula named by ParentFormulaTypedId.
            return (RecipeBase)(compositionRow.IsTopLevel ? compositionRow.TopLevelFormula : compositionRow.TopLevelFormula.GetSubFormula(compositionRow.ParentFormulaTypedId));
        }

        private async Task OnSequenceEdited(RowCellValue arg)
        {
            var compositionRow = (CompositionRow)arg.CurrentRow;
            var sequence = (int?)arg.CellValue;
            // Both branches send the same parent id, domain key and sequence, which may be null
            // when the cell is cleared. A formula used in a project goes through the API function;
            // otherwise the shared function is used.
            if (_isUsedInProject)
            {
                await ExecuteFunction(ApiFunction.FormulaSetCompositionSequence, Formula,
                    new FunctionArgument()
                        .WithTypedId(compositionRow.ParentFormulaTypedId)
                        .WithString(compositionRow.CompositionValue.DomainKey)
                        .WithInt(sequence));
            }
            else
            {
                await ExecuteSharedFunction(SharedFunction.FormulaSetCompositionSequence, Formula,
                    new FunctionArgument()
                        .WithTypedId(compositionRow.ParentFormulaTypedId)
                        .WithString(compositionRow.CompositionValue.DomainKey)
                        .WithInt(sequence));
            }
        }
    }
}
