/*
 * Routes the consolidated-materials screens' requests through shared functions that the view-model
 * helper runs with the shared state attached, and turns their JSON results into row collections or
 * events. Edit handlers run the shared function first and raise their matching event only when the
 * response reports success, so listeners never react to a rejected edit. Row builders refresh
 * materials first when a solution is available, then put the built rows into the caller's
 * collection. Header lookups read the view model's entity directly, and grid focus and parametrics
 * checks go to a focus manager that is private to each controller instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials
{
    /// <summary>
    /// Serves both the consolidated overview and the per-recipe material detail, so it implements
    /// the generic and the non-generic detail-per-recipe controller interfaces alongside its own
    /// interface.
    /// </summary>
    public class MultiblendConsolidatedMaterialsController : IMultiblendConsolidatedMaterialsController,
        IMaterialDetailPerRecipeController<RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow, RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection, BestmixFormulaMaterialConstraintType>,
        IMaterialDetailPerRecipeController
    {
        /// <summary>
        /// Every shared-function call goes through this helper, which also supplies the project
        /// template, the entity, the optimization type, external constraints and main-formula
        /// editing.
        /// </summary>
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        /// <summary>
        /// Supplies SolutionAvailable, IsMultiDimension, Entity and HasAccessRead, which decide
        /// whether materials are refreshed and how headers are looked up.
        /// </summary>
        private readonly RecipeMultiblendConsolidatedMaterialsViewModel _consolidatedMaterialsViewModel;
        /// <summary>
        /// Null means the controller has no reference external constraint, and both
        /// HasReferenceExternalConstraint and GetExternalConstraint test for that.
        /// </summary>
        private readonly int? _referenceExternalConstraintId;
        private MultiblendConsolidatedMaterialsFocussedGridManager _focussedGridManager;

        public MultiblendConsolidatedMaterialsController(
            RecipeMultiblendConsolidatedMaterialsViewModel consolidatedMaterialsViewModel,
            RecipeMultiblendViewModelHelper viewModelHelper,
            int? referenceExternalConstraintId)
        {
            _viewModelHelper = viewModelHelper;
            _consolidatedMaterialsViewModel = consolidatedMaterialsViewModel;
            _referenceExternalConstraintId = referenceExternalConstraintId;

            // Focus recorded through SetGridFocus is kept here and read later by
            // TryGetValidParametericsArg, so those two calls share this instance.
            _focussedGridManager = new MultiblendConsolidatedMaterialsFocussedGridManager();
        }

        #region Material Dimension Values

        /// <summary>
        /// Raised only after the shared function reports success, so a failed edit produces no
        /// event.
        /// </summary>
        public event EventHandler<ConsolidatedMaterialConstraintValueChangedEventArgs> ConsolidatedMaterialConstraintValueEdited;
        public async Task OnConsolidatedMaterialConstraintValueEdited(RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValueArg setConsolidatedMaterialConstraintValueArg)
        {
            var functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValue, setConsolidatedMaterialConstraintValueArg);
            if (functionResponse.Success)
            {
                // Every field of the event args is copied from the submitted argument rather than
                // the response, so listeners receive the value exactly as it was entered.
                ConsolidatedMaterialConstraintValueEdited?.Invoke(this,
                    new ConsolidatedMaterialConstraintValueChangedEventArgs(
                        setConsolidatedMaterialConstraintValueArg.MaterialTypedId,
                        setConsolidatedMaterialConstraintValueArg.IsConcentrate,
                        setConsolidatedMaterialConstraintValueArg.SiteId,
                        setConsolidatedMaterialConstraintValueArg.DimensionId,
                        setConsolidatedMaterialConstraintValueArg.FieldName,
                        setConsolidatedMaterialConstraintValueArg.NewValue));
            }
        }

        /// <summary>
        /// Raised only on success, with price details that come from the function result rather
        /// than from the caller.
        /// </summary>
        public event EventHandler<GlobalMaterialMarketPriceValueEditedEventArgs> ConsolidatedMaterialMarketPriceValueEdited;
        public async Task OnConsolidatedMaterialMarketPriceValueEdited(RecipeMultiblendSetGlobalMaterialMarketPriceValueArg setGlobalMaterialMarketPriceValueArg)
        {
            var functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetGlobalMaterialMarketPriceValue, setGlobalMaterialMarketPriceValueArg);
            if (functionResponse.Success)
            {
                // The result carries what the shared function derived, such as the mapped
                // dimension id, the visual price, the default and overlay flags, and the customer
                // and site prices with their ids; only the material, concentrate, site and
                // dimension identity comes from the argument.
                var priceValueResult =
                    functionResponse.Result.Json.FromJson<RecipeMultiblendSetGlobalMaterialMarketPriceValueResult>();
                ConsolidatedMaterialMarketPriceValueEdited?.Invoke(this,
                    new GlobalMaterialMarketPriceValueEditedEventArgs(
                        materialTypedId: setGlobalMaterialMarketPriceValueArg.MaterialTypedId,
                        isConcentrate: setGlobalMaterialMarketPriceValueArg.IsConcentrate,
                        siteId: setGlobalMaterialMarketPriceValueArg.SiteId,
                        dimensionId: setGlobalMaterialMarketPriceValueArg.DimensionId,
                        mappedDimensionId: priceValueResult.MappedDimensionId,
                        visualPrice: priceValueResult.VisualPrice,
                        isPriceDefault: priceValueResult.IsPriceDefault,
                        isPriceOverlay: priceValueResult.IsPriceOverlay,
                        priceCustomerId: priceValueResult.PriceCustomerId,
                        ingredientPriceCustomer: priceValueResult.IngredientPriceCustomer,
                        priceSiteId: priceValueResult.PriceSiteId,
                        ingredientPriceSite: priceValueResult.IngredientPriceSite));
            }
        }

        #endregion

        #region Multi Blend Project Materials - Overview

        /// <summary>
        /// Forwards to the helper and returns its task unchanged, so the result means exactly what
        /// the helper reports.
        /// </summary>
        public Task<bool> SyncDataForOptimization()
        {
            return _viewModelHelper.SyncDataForOptimization();
        }

        /// <summary>
        /// The rows are built inside the timing scope, and only afterwards is the caller's
        /// collection filled through ReplaceAll, so the caller keeps its own collection instance.
        /// </summary>
        public async Task UpdateConsolidatedMaterialRows(RecipeMultiblendConsolidatedMaterialOverviewRowCollection consolidatedMaterialsRows)
        {
            RecipeMultiblendConsolidatedMaterialOverviewRowCollection result;
            using (var timer = new StopWatchTimer("CreateConsolidatedMaterialRows"))
            {
                // Materials are refreshed only when a solution exists; without one, the rows are
                // built from the shared state as it stands.
                if (_consolidatedMaterialsViewModel.SolutionAvailable)
                {
                    timer.IntermediateResult("Before RefreshMaterials");
                    // The refresh is awaited before the build so that the rows reflect edits
                    // already made in the editor.
                    await RefreshMaterials();
                    timer.IntermediateResult("After RefreshMaterials");
                }

                result = await BuildConsolidatedMaterialRows();
            }

            consolidatedMaterialsRows.ReplaceAll(result);
        }

        /// <summary>
        /// Follows the same refresh-then-build-then-ReplaceAll order as
        /// UpdateConsolidatedMaterialRows, but builds consumption rows.
        /// </summary>
        public async Task UpdateConsolidatedMaterialConsumptionOverviewRows(
            RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection consolidatedMaterialsOverviewRows)
        {
            RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection result;
            using (var timer = new StopWatchTimer("CreateConsolidatedMaterialRows"))
            {
                if (_consolidatedMaterialsViewModel.SolutionAvailable)
                {
                    timer.IntermediateResult("Before RefreshMaterials");
                    await RefreshMaterials();
                    timer.IntermediateResult("After RefreshMaterials");
                }

                result = await BuildConsolidatedMaterialConsumptionOverviewRows();
            }

            consolidatedMaterialsOverviewRows.ReplaceAll(result);
        }

        /// <summary>
        /// Runs the refresh with a null argument and ignores the response, so a failed refresh does
        /// not stop the build that follows.
        /// </summary>
        private async Task RefreshMaterials()
        {
            // Sync changes from editor
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendRefreshMaterials, null);
        }

        private async Task<RecipeMultiblendConsolidatedMaterialOverviewRowCollection> BuildConsolidatedMaterialRows()
        {
            // No argument is needed, because the shared state passed by the helper holds
            // everything the build reads.
            var functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildConsolidatedMaterialOverviewRows, null);

            return functionResponse.Result.Json.FromJson<RecipeMultiblendConsolidatedMaterialOverviewRowCollection>();
        }

        private async Task<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection> BuildConsolidatedMaterialConsumptionOverviewRows()
        {
            // Each nullable flag counts only when it is exactly true. For example, ApplyStock
            // null, ApplyContractStock false and a single-dimension type give false, while
            // ApplyContractStock true alone gives true.
            bool showPerDimension = _viewModelHelper.ProjectTemplate.ApplyStock == true ||
                _viewModelHelper.ProjectTemplate.ApplyContractStock == true ||
                _viewModelHelper.IsMultiDimensionType;

            // The per-dimension choice reaches the shared function as a single bool argument.
            var functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendBuildConsolidatedMaterialConsumptionOverviewRows,
                new FunctionArgument().WithBool(showPerDimension));

            return functionResponse.Result.Json.FromJson<RecipeMultiblendConsolidatedMaterialConsumptionOverviewRowCollection>();
        }

        #endregion

        #region Material Detail Per Recipe

        /// <summary>
        /// Returns the header of the matching project material, or the header of a placeholder
        /// material when the project has none.
        /// </summary>
        public NorrorelTranslateToken GetProjectMaterialHeader(NorrorelTypedId materialTypedId, bool isConcentrate, int dimensionId)
        {
            // A mapped dimension id is computed only for multi-dimension entities; otherwise it
            // stays null and the lookup uses no dimension.
            var mappedDimensionId = _consolidatedMaterialsViewModel.IsMultiDimension ?
                new RecipeMultiblendDimensionHelper(_consolidatedMaterialsViewModel.Entity).GetMappedDimensionId(dimensionId) :
                (int?)null;
            // A mapped id of -1 makes the lookup ignore the dimension and take the first material
            // with the same typed id and concentrate flag. Any other value, including null, goes
            // to Find with that mapped id.
            var materialDetail = mappedDimensionId == -1 ?
                // In externe IL kan het zijn dat de grondstof op een latere datum wordt ingehaald.
                _consolidatedMaterialsViewModel.Entity.Materials
                    .FirstOrDefault(x => x.MaterialTypedId == materialTypedId && x.IsConcentrate == isConcentrate) :
                _consolidatedMaterialsViewModel.Entity.Materials.Find(materialTypedId, isConcentrate, mappedDimensionId);

            // A placeholder material is created with FromFutureDimension set to false and the same
            // mapped dimension, so a header can still be shown.
            if (materialDetail == null)
            {
                // For material information when material not available in the project
                materialDetail = new FormulaProjectMaterial(materialTypedId, false, mappedDimensionId) { FromFutureDimension = false };
            }

            return materialDetail.MaterialDetailHeader;
        }

        /// <summary>
        /// Forwards to the helper's GetSoverModelOptimizationType without changing the result.
        /// </summary>
        public OptimizationType GetSolverModelOptimizationType() => _viewModelHelper.GetSoverModelOptimizationType();

        /// <summary>
        /// The rows are built for one material, identified only by its typed id, across every
        /// recipe in the shared state.
        /// </summary>
        public async Task<RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection> BuildMaterialDetailPerRecipeRows(NorrorelTypedId materialTypedId)
        {
            using (new StopWatchTimer("BuildConsolidatedMaterialDetailPerRecipeRows"))
            {
                var functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRows,
                    new RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRowsArg(materialTypedId));
                return functionResponse.Result.Json.FromJson<RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection>();
            }
        }

        /// <summary>
        /// External constraint
        /// </summary>
        public bool HasReferenceExternalConstraint => _referenceExternalConstraintId is not null;
        /// <summary>
        /// With no reference id, this returns an already completed task holding null and does not
        /// call the helper.
        /// </summary>
        public Task<ExternalConstraint> GetExternalConstraint() =>
            _referenceExternalConstraintId is null ? Task.FromResult<ExternalConstraint>(null) :
                _viewModelHelper.GetExternalConstraint(_referenceExternalConstraintId.Value);

        public event EventHandler<MaterialConstraintTypeChangedEventArgs> MaterialConstraintTypeEdited;
        public async Task OnMaterialConstraintTypeEdited(FormulaDataSetMaterialConstraintTypeFromConsolidatedDetailPerRecipeArg setConstraintTypeArg)
        {
            // Precondition: the material's parent formula must be a recipe, and the guard runs
            // before the shared function is called.
            Ensure.That(setConstraintTypeArg.FormulaMaterialArg.MaterialParentFormulaTypedId.IsRecipe(), "Constraints can only be edited for recipes.");
            var functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetMaterialConstraintTypeFromConsolidatedDetailPerRecipe, setConstraintTypeArg);
            if (functionResponse.Success)
            {
                // The result is a list, and one event is raised per entry. For example, two
                // entries raise the event twice, each with that entry's MainFormulaTypedId and the
                // same constraint name and material fields from the argument.
                var setConstraintResultList = functionResponse.Result.Json.FromJson<List<FormulaDataSetMaterialConstraintTypeResult>>();
                // Een grondstof met meerdere instanties voor hetzelfde recept in de receptenlijst wordt volgens hetzelfde algoritme aangepast.
                foreach (var setConstraintResult in setConstraintResultList)
                {
                    MaterialConstraintTypeEdited?.Invoke(this,
                        new MaterialConstraintTypeChangedEventArgs(
                            setConstraintTypeArg.ConstraintTypeName,
                            setConstraintTypeArg.FormulaMaterialArg.MaterialTypedId,
                            setConstraintTypeArg.FormulaMaterialArg.IsConcentrate,
                            setConstraintTypeArg.FormulaMaterialArg.MaterialParentFormulaTypedId,
                            setConstraintResult.MainFormulaTypedId,
                            setConstraintResult));
                }
            }
        }

        public event EventHandler<MaterialConstraintValueChangedEventArgs> MaterialConstraintValueEdited;
        /// <summary>
        /// Returns the set result on success and null on failure, and in the failure case no events
        /// are raised and no reoptimization is run.
        /// </summary>
        public async Task<FormulaDataSetMaterialConstraintValueResult> OnMaterialConstraintValueEdited(
            FormulaDataSetMaterialConstraintValueFromConsolidatedDetailPerRecipeArg setMaterialConstraintValueArg)
        {
            Ensure.That(setMaterialConstraintValueArg.FormulaMaterialArg.MaterialParentFormulaTypedId.IsRecipe(), "Constraints can only be edited for recipes.");
            FormulaDataSetMaterialConstraintValueResult setConstraintResult = null;
            var functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetMaterialConstraintValueFromConsolidatedDetailPerRecipe, setMaterialConstraintValueArg);
            if (functionResponse.Success)
            {
                setConstraintResult = functionResponse.Result.Json.FromJson<FormulaDataSetMaterialConstraintValueResult>();
                // One value-changed event is raised for each main recipe id that the result lists.
                foreach (var mainRecipeTypedId in setConstraintResult.MainRecipeTypedIds)
                {
                    MaterialConstraintValueEdited?.Invoke(this,
                        new MaterialConstraintValueChangedEventArgs(
                            mainRecipeTypedId,
                            setMaterialConstraintValueArg.FormulaMaterialArg.MaterialParentFormulaTypedId,
                            setMaterialConstraintValueArg.FormulaMaterialArg.MaterialTypedId,
                            setMaterialConstraintValueArg.FormulaMaterialArg.IsConcentrate,
                            setMaterialConstraintValueArg.FieldName,
                            setMaterialConstraintValueArg.NewValue));
                }
                // The scheduled free model is aborted before the local-constraint reoptimization
                // and scheduled again once it has completed.
                _viewModelHelper.AbortScheduleFreeModel();
                // Reoptimizes using the same parent formula, material, concentrate flag and field
                // name as the edit. The reassigned response is not what the method returns,
                // because the method returns the first call's result.
                functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendOptimizeChangeLocalMaterialConstraint,
                    new RecipeMultiblendOptimizeChangeLocalMaterialConstraintArg(
                        setMaterialConstraintValueArg.FormulaMaterialArg.MaterialParentFormulaTypedId, // formulaTypedId
                        setMaterialConstraintValueArg.FormulaMaterialArg.MaterialTypedId, // materialTypedId
                        setMaterialConstraintValueArg.FormulaMaterialArg.IsConcentrate, // isConcentrate
                        setMaterialConstraintValueArg.FieldName)); // fieldName = Min, Max
                _viewModelHelper.ScheduleFreeModel();
            }

            return setConstraintResult;
        }

        /// <summary>
        /// fieldName selects which row properties are written. A name matching none of the three
        /// branches still runs the shared function but leaves the row unchanged.
        /// </summary>
        public async Task UpdateSourceForProductionMinimumAndStepValue(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow row, string fieldName)
        {
            var result =
                (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetSourceForProductionMinimumOrStepValue,
                    new RecipeMultiblendGetSourceForProductionMinimumOrStepValueArg(
                        row.FormulaTypedId,
                        row.MaterialTypedId,
                        false,
                        fieldName))).Result
                .Json.FromJson<RecipeMultiblendGetSourceForProductionMinimumOrStepValueResult>();
            if (fieldName == nameof(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow.VisualProductionMinimum))
            {
                // The production-minimum branch writes the visual value and whether that value
                // came from material info or from production parameters.
                row.VisualProductionMinimum = result.VisualValue;
                row.ProductionMinimumFromMaterialInfo = result.FromMaterialInfo;
                row.ProductionMinimumFromProductionParameters = result.FromProductionParameters;
            }
            else if (fieldName == nameof(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow.VisualCapacity))
            {
                // The capacity branch writes the same three kinds of property as the
                // production-minimum branch, for capacity.
                row.VisualCapacity = result.VisualValue;
                row.CapacityFromMaterialInfo = result.FromMaterialInfo;
                row.CapacityFromProductionParameters = result.FromProductionParameters;
            }
            else if (fieldName == nameof(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow.VisualStepValue))
            {
                // Only the step-value branch also records whether the value came from the loading
                // sheet.
                row.VisualStepValue = result.VisualValue;
                row.StepValueFromMaterialInfo = result.FromMaterialInfo;
                row.StepValueFromProductionParameters = result.FromProductionParameters;
                row.StepValueFromLoadingSheet = result.FromLoadingSheet;
            }
        }

        /// <summary>
        /// Fetches the local constraint bounds for the row's formula and material and overwrites
        /// only the row's visual minimum and maximum.
        /// </summary>
        public async Task UpdateBoundsForEnzyme(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow row)
        {

            var result =
                (await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendGetLocalMaterialConstraintBounds,
                    new RecipeMultiblendGetLocalMaterialConstraintBoundsArg(
                        row.FormulaTypedId,
                        row.MaterialTypedId,
                        false))).Result
                .Json.FromJson<RecipeMultiblendGetLocalMaterialConstraintBoundsResult>();
            row.VisualMinimum = result.VisualMinimum;
            row.VisualMaximum = result.VisualMaximum;
        }

        #endregion

        #region Manage grid focus

        /// <summary>
        /// The section and grid context are stored in this controller's focus manager, where
        /// TryGetValidParametericsArg reads them.
        /// </summary>
        public void SetGridFocus(ConsolidatedMaterialsTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
        {
            _focussedGridManager.SetGridFocus(screenSection, gridContext);
        }

        public bool TryGetValidParametericsArg(int dimensionId, int siteId, out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
        {
            // The entity is passed in together with the dimension and site ids, and the manager
            // decides whether a usable argument exists.
            return _focussedGridManager.TryGetValidParametericsArg(_consolidatedMaterialsViewModel.Entity, dimensionId, siteId, out parametricsArg);
        }

        #endregion

        #region Formula properties

        /// <summary>
        /// Read from the helper's entity, not from the consolidated view model.
        /// </summary>
        public NorrorelDomainType ForFormulaType => _viewModelHelper.Entity.ForFormulaType;
        public bool HasAccessRead => _consolidatedMaterialsViewModel.HasAccessRead;

        #endregion

        #region Edit Main Formula

        public event EventHandler<EventArgs> MainFormulaEdited;
        /// <summary>
        /// Returns false for a null row or a row that is not main level without asking the helper.
        /// </summary>
        public bool CanEditMainFormula(RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow row) =>
            row != null && row.IsMainLevel && _viewModelHelper.CanEditMainFormula(row);
        /// <summary>
        /// The event is raised only after the edit has been awaited. It carries empty args, so
        /// listeners must read the new state themselves.
        /// </summary>
        public async Task EditMainFormula(ViewModelBase owner, INorrorelGridContext ownerGrid, IMultiblendRecipeRow row)
        {
            await _viewModelHelper.EditMainFormula(owner, ownerGrid, row);
            MainFormulaEdited?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
