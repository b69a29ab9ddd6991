/*
 * Connects the multiblend formula detail view model to shared functions that run through the
 * view-model helper. Each read builds a function argument, executes a SharedFunction with the
 * shared state and deserializes the JSON result into grid rows or result objects. Edit handlers
 * for composition, consolidated composition, nutrient and swing-active values first send the
 * change. Only when the response reports success do they raise the matching event. Constraint
 * value edits then run a local re-optimization between AbortScheduleFreeModel and
 * ScheduleFreeModel. A focussed grid manager tracks the focused grid on each tab, builds the
 * parametrics wizard argument, and is replaced after every entity refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Norrorel.Framework.Frontend.Classes.Grid;

#nullable enable

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail
{
    public class MultiblendFormulaDetailController : IMultiblendFormulaDetailController
    {
        /// <summary>
        /// Source of MainFormula, CanEditMainFormula, permissions and the list-object cache; it is
        /// also handed to the overlay description helper.
        /// </summary>
        private readonly MultiblendFormulaDetailViewModel _formulaDetailViewModel;
        /// <summary>
        /// Runs every shared function for this controller and owns the free-model scheduling that
        /// the value edits pause and re-arm.
        /// </summary>
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        /// <summary>
        /// Fixed at construction; null means there is no reference external constraint, which is
        /// what HasReferenceExternalConstraint and GetExternalConstraint test.
        /// </summary>
        private readonly int? _referenceExternalConstraintId;
        /// <summary>
        /// Not readonly because OnAfterEntityRefresh swaps in a new instance.
        /// </summary>
        private MultiblendFormulaDetailFocussedGridManager _focussedGridManager;

        public MultiblendFormulaDetailController(MultiblendFormulaDetailViewModel formulaDetailViewModel, RecipeMultiblendViewModelHelper viewModelHelper, int? referenceExternalConstraintId)
        {
            _formulaDetailViewModel = formulaDetailViewModel;
            _viewModelHelper = viewModelHelper;
            _referenceExternalConstraintId = referenceExternalConstraintId;
            _focussedGridManager = new MultiblendFormulaDetailFocussedGridManager();
            GetIngredientOverlayDescriptionsForCustomer = new Helpers.GetIngredientOverlayDescriptionsForCustomerHelper(_formulaDetailViewModel);
        }

        public Helpers.GetIngredientOverlayDescriptionsForCustomerHelper GetIngredientOverlayDescriptionsForCustomer { get; set; }

        /// <summary>
        /// Discards any grid focus recorded before the refresh, so grids must call the
        /// Set...GridFocus methods again before the TryGetValid... methods see them.
        /// </summary>
        public void OnAfterEntityRefresh()
        {
            _focussedGridManager = new MultiblendFormulaDetailFocussedGridManager();
        }

        public async Task InitializeFormulaModel(int recipeId)
        {
            // The recipe id is wrapped in a one-element int list because this function takes its
            // ids through WithIntList.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendInitializeRecipeModels,
                new FunctionArgument()
                    .WithIntList(new List<int> { recipeId }));
        }

        public bool HasReferenceExternalConstraint => _referenceExternalConstraintId != null;

        public async Task<ExternalConstraint?> GetExternalConstraint()
        {
            // Without a reference id, the method returns null and makes no helper call.
            if (!_referenceExternalConstraintId.HasValue)
                return null;

            return await _viewModelHelper.GetExternalConstraint(_referenceExternalConstraintId.Value);
        }

        public OptimizationType GetSolverModelOptimizationType()
        {
            return _viewModelHelper.GetSoverModelOptimizationType();
        }

        public async Task<RecipeMultiblendFormulaDetailCompositionRowCollection> ConvertCompositionValuesToRows(int recipeId)
        {
            // The shared function returns the composition rows as JSON, which is deserialized
            // straight into the row collection; the null-forgiving operator assumes a non-null
            // result.
            RecipeMultiblendFormulaDetailCompositionRowCollection rows = JsonExtensions.FromJson<RecipeMultiblendFormulaDetailCompositionRowCollection>(
                (await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendBuildFormulaDetailCompositionRows,
                    new FunctionArgument().WithInt(recipeId))).Result.Json)!;
            return rows;
        }

        public event System.EventHandler<MaterialConstraintTypeChangedEventArgs>? MaterialConstraintTypeEdited;

        public async Task OnMaterialConstraintTypeEdited(FormulaDataSetMaterialConstraintTypeArg setConstraintTypeArg)
        {
            // Rejects materials whose parent formula is not a recipe before anything is sent.
            Ensure.That(setConstraintTypeArg.FormulaMaterialArg.MaterialParentFormulaTypedId.IsRecipe(), "Constraints can only be edited for recipes.");

            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSetMaterialConstraintType, setConstraintTypeArg);
            
            if (response.Success)
            {
                // In the case of special canceling due to 'all occurrences of parent' a model can become invalidated across formula's. 
                // We need to fire off the necessary events so the foreground can correctly update its state/variable cache
                List<FormulaDataSetMaterialConstraintTypeResult> results = response.Result.Json.FromJson<List<FormulaDataSetMaterialConstraintTypeResult>>()!;
                // Raises one event per returned result. For example, three results raise three
                // events that share the constraint type and material but carry each result's own
                // MainFormulaTypedId. An empty list raises none.
                foreach (var result in results)
                {
                    MaterialConstraintTypeEdited?.Invoke(this,
                        new MaterialConstraintTypeChangedEventArgs(
                            setConstraintTypeArg.ConstraintTypeName,
                            setConstraintTypeArg.FormulaMaterialArg.MaterialTypedId,
                            setConstraintTypeArg.FormulaMaterialArg.IsConcentrate,
                            setConstraintTypeArg.FormulaMaterialArg.MaterialParentFormulaTypedId,
                            result.MainFormulaTypedId,
                            result));
                }
            }
        }

        public event System.EventHandler<MaterialConstraintValueChangedEventArgs>? MaterialConstraintValueEdited;

        /// <summary>
        /// Order: set the value, raise one event per affected main recipe, then re-optimize locally
        /// around the free-model schedule. On a failed response none of this runs and the returned
        /// value is null.
        /// </summary>
        public async Task<FormulaDataSetMaterialConstraintValueResult> OnMaterialConstraintValueEdited(FormulaDataSetMaterialConstraintValueArg setMaterialConstraintValueArg)
        {
            Ensure.That(setMaterialConstraintValueArg.FormulaMaterialArg.MaterialParentFormulaTypedId.IsRecipe(), "Constraints can only be edited for recipes.");
            
            FormulaDataSetMaterialConstraintValueResult? setConstraintResult = null;

            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSetMaterialConstraintValue, setMaterialConstraintValueArg);
            if (response.Success)
            {
                setConstraintResult = response.Result.Json.FromJson<FormulaDataSetMaterialConstraintValueResult>();

                // In the case of special canceling due to 'all occurrences of parent' a model can become invalidated across formula's. 
                // We need to fire off the necessary events so the foreground can correctly update its state/variable cache
                foreach (NorrorelTypedId mainRecipeTypedId in setConstraintResult!.MainRecipeTypedIds)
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

                // Pending free-model scheduling is aborted before the local optimization and
                // re-armed at the end, so it is not pending while the optimization runs.
                _viewModelHelper.AbortScheduleFreeModel();

                // The optimization response replaces the earlier one but is not inspected; the
                // method still returns the set-constraint result.
                response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendOptimizeChangeLocalMaterialConstraint, new RecipeMultiblendOptimizeChangeLocalMaterialConstraintArg(
                        setMaterialConstraintValueArg.FormulaMaterialArg.MaterialParentFormulaTypedId,
                        setMaterialConstraintValueArg.FormulaMaterialArg.MaterialTypedId,
                        setMaterialConstraintValueArg.FormulaMaterialArg.IsConcentrate,
                        setMaterialConstraintValueArg.FieldName));

                // Restarts free-model scheduling once the local optimization has finished.
                _viewModelHelper.ScheduleFreeModel();
            }

            return setConstraintResult!;
        }

        public event System.EventHandler<MaterialSwingActiveValueChangedEventArgs>? MaterialSwingActiveValueEdited;

        public async Task OnMaterialSwingActiveValueEdited(FormulaDataSetMaterialSwingActiveValueArg setMaterialSwingActiveValueArg)
        {
            // As with constraints, swing-active edits are accepted only when the main formula is a
            // recipe.
            Ensure.That(setMaterialSwingActiveValueArg.MainFormulaTypedId.IsRecipe(), "Swing active can only be edited for recipes.");

            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSetMaterialSwingActiveValue, setMaterialSwingActiveValueArg);
            if (response.Success)
            {
                // Raises one event carrying the main formula and material; no optimization follows
                // this edit.
                MaterialSwingActiveValueEdited?.Invoke(this,
                    new MaterialSwingActiveValueChangedEventArgs(
                        setMaterialSwingActiveValueArg.MainFormulaTypedId,
                        setMaterialSwingActiveValueArg.MaterialTypedId));
            }
        }

        /// <summary>
        /// Fetches updated rows for every occurrence of the row's parent formula in the main
        /// formula. It copies their values into the existing row objects, matched by RecipeNodeId,
        /// so the composition keeps the same row instances. For example, updates for node ids 5 and
        /// 9 change only those two rows.
        /// </summary>
        public async Task UpdateConstraintValuesForAllOccurrencesOfParent(NorrorelTypedId mainFormulaTypedId, RecipeMultiblendFormulaDetailCompositionRowCollection composition, RecipeMultiblendFormulaDetailCompositionRow row)
        {
            var rslt = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParent, new RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParentArg(mainFormulaTypedId, row.MaterialParentFormulaTypedId, row.MaterialTypedId));

            // The JSON is read directly from the result; this method does not consult a success
            // flag.
            var argResult = rslt.Result.Json.FromJson<RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParentResult>()!;
            
            foreach (var updatedRow in argResult.UpdatedRows)
            {
                // Single needs exactly one composition row per node id; it throws
                // InvalidOperationException if none or several match.
                var oldRow = composition.Single(r => r.RecipeNodeId == updatedRow.RecipeNodeId);
                // Copies the visual limits, production minimum, capacity and step value together
                // with their material-info and production-parameter sources.
                oldRow.VisualMinimum = updatedRow.VisualMinimum;
                oldRow.VisualMaximum = updatedRow.VisualMaximum;
                oldRow.VisualRootMinimum = updatedRow.VisualRootMinimum;
                oldRow.VisualRootMaximum = updatedRow.VisualRootMaximum;
                oldRow.VisualProductionMinimum = updatedRow.VisualProductionMinimum;
                oldRow.VisualCapacity = updatedRow.VisualCapacity;
                oldRow.ProductionMinimumFromMaterialInfo = updatedRow.ProductionMinimumFromMaterialInfo;
                oldRow.CapacityFromMaterialInfo = updatedRow.CapacityFromMaterialInfo;
                oldRow.ProductionMinimumFromProductionParameters = updatedRow.ProductionMinimumFromProductionParameters;
                oldRow.CapacityFromProductionParameters = updatedRow.CapacityFromProductionParameters;
                oldRow.VisualStepValue = updatedRow.VisualStepValue;
                oldRow.StepValueFromMaterialInfo = updatedRow.StepValueFromMaterialInfo;
                oldRow.StepValueFromProductionParameters = updatedRow.StepValueFromProductionParameters;
            }
        }

        /// <summary>
        /// fieldName selects which value and its source flags are refreshed. A field name matching
        /// none of the three branches still makes the call but leaves the row unchanged. The
        /// concentrate flag is always sent as false.
        /// </summary>
        public async Task UpdateSourceForProductionMinimumAndStepValue(RecipeMultiblendFormulaDetailCompositionRow row, string fieldName)
        {
            var rslt = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendGetSourceForProductionMinimumOrStepValue, new RecipeMultiblendGetSourceForProductionMinimumOrStepValueArg(row.MaterialParentFormulaTypedId, row.MaterialTypedId, false, fieldName));

            var argResult = rslt.Result.Json.FromJson<RecipeMultiblendGetSourceForProductionMinimumOrStepValueResult>()!;
            // Comparing against nameof keeps the branch in step with the property name. For
            // example, passing "VisualCapacity" updates the capacity and its two sources.
            if (fieldName == nameof(row.VisualProductionMinimum))
            {
                row.VisualProductionMinimum = argResult.VisualValue;
                row.ProductionMinimumFromMaterialInfo = argResult.FromMaterialInfo;
                row.ProductionMinimumFromProductionParameters = argResult.FromProductionParameters;
            }
            else if (fieldName == nameof(row.VisualCapacity))
            {
                row.VisualCapacity = argResult.VisualValue;
                row.CapacityFromMaterialInfo = argResult.FromMaterialInfo;
                row.CapacityFromProductionParameters = argResult.FromProductionParameters;
            }
            else if (fieldName == nameof(row.VisualStepValue))
            {
                // The step value is the only branch that also carries a loading-sheet source.
                row.VisualStepValue = argResult.VisualValue;
                row.StepValueFromMaterialInfo = argResult.FromMaterialInfo;
                row.StepValueFromProductionParameters = argResult.FromProductionParameters;
                row.StepValueFromLoadingSheet = argResult.FromLoadingSheet;
            }
        }

        /// <summary>
        /// Editing needs an editable main formula, a non-null row, a recipe material and a
        /// non-fixed recipe. The user must also have Update permission on both the cached recipe
        /// and its template. A null row yields false.
        /// </summary>
        public bool CanEditMaterial(RecipeMultiblendFormulaDetailCompositionRow? row)
        {
            // Short-circuiting means the cache and permission lookups run only for rows that
            // passed the cheap checks.
            bool canEditMaterial = _formulaDetailViewModel.CanEditMainFormula && 
                                   row != null && 
                                   row.MaterialTypedId.IsRecipe() &&
                                   row.IsFixedRecipe == false;

            if (canEditMaterial)
            {
                // row.Id is used as the key of the cached ListRecipe; the null-forgiving operator
                // is covered by the row != null check above.
                var recipe = _formulaDetailViewModel.SharedBusinessServices.ListObjectCache.Get<ListRecipe>(row!.Id);
                canEditMaterial = _formulaDetailViewModel.Permissions.HasDataPermission(recipe, EntityPermission.Update) && 
                                  _formulaDetailViewModel.Permissions.HasDataPermission(recipe.RecipeTemplate, EntityPermission.Update);
            }
            
            return canEditMaterial;
        }
        
        public event System.EventHandler<EditIncludedRecipeRequestEventArgs>? EditIncludedRecipeRequested;

        /// <summary>
        /// Raises the request only for recipe materials and does not itself check CanEditMaterial.
        /// </summary>
        public void EditMaterial(int mainRecipeId, RecipeMultiblendFormulaDetailCompositionRow row)
        {
            if (row.MaterialTypedId.IsRecipe())
            {
                EditIncludedRecipeRequestEventArgs e = new EditIncludedRecipeRequestEventArgs(mainRecipeId, row.Id);
                EditIncludedRecipeRequested?.Invoke(this, e);
            }
        }

        public void SetCompositionGridFocus(INorrorelGridContext gridContext)
        {
            // Records the composition grid as focused so the composition-tab parametrics argument
            // can be built from it.
            _focussedGridManager.SetCompositionGridFocus(gridContext);
        }

        public bool TryGetValidParametericsArgForCompositionTab(out RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg? parametricsArg)
        {
            // The manager builds the argument from the current main formula; the bool result and
            // the out value come from the manager.
            return _focussedGridManager.TryGetValidParametericsArgForCompositionTab(_formulaDetailViewModel.MainFormula, out parametricsArg);
        }

        // Consolidated Composition -------------------------------------------------------------------------------------

        public async Task<RecipeMultiblendConsolidatedMaterialCompositionRowCollection> ConvertConsolidatedCompositionValuesToRows(int recipeId)
        {
            // Same pattern as the composition rows, using the consolidated-material build
            // function.
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendBuildFormulaConsolidatedMaterialCompositionRows,
                    new FunctionArgument().WithInt(recipeId))).Result.Json.FromJson<RecipeMultiblendConsolidatedMaterialCompositionRowCollection>()!;
        }
        
        public event System.EventHandler<ConsolidatedCompositionConstraintValueChangedEventArgs>? ConsolidatedCompositionConstraintValueEdited;

        /// <summary>
        /// Sends the edit, raises one event for the main formula named in the result, then
        /// re-optimizes locally between the free-model abort and reschedule. No recipe precondition
        /// is checked here.
        /// </summary>
        public async Task OnConsolidatedCompositionConstraintValueEdited(FormulaDataSetConsolidatedCompositionConstraintValueArg setConsolidatedMaterialValueArg)
        {
            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSetConsolidatedCompositionConstraintValue, setConsolidatedMaterialValueArg);
            if (response.Success)
            {
                var rslt = response.Result.Json.FromJson<FormulaDataSetConsolidatedCompositionConstraintValueResult>()!;
                ConsolidatedCompositionConstraintValueChangedEventArgs e = new ConsolidatedCompositionConstraintValueChangedEventArgs(rslt.MainFormulaTypedId);
                ConsolidatedCompositionConstraintValueEdited?.Invoke(this, e);

                _viewModelHelper.AbortScheduleFreeModel();

                // The argument carries raw ids, so typed ids are built here: FormulaId as a Recipe
                // and IngredientId as an Ingredient.
                response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraint, new RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraintArg(
                        NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, setConsolidatedMaterialValueArg.FormulaId),
                        NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, setConsolidatedMaterialValueArg.IngredientId),
                        setConsolidatedMaterialValueArg.IsConcentrate,
                        setConsolidatedMaterialValueArg.FieldName));

                _viewModelHelper.ScheduleFreeModel();
            }
        }

        public event System.EventHandler<ConsolidatedCompositionConstraintTypeChangedEventArgs>? ConsolidatedCompositionConstraintTypeEdited;

        /// <summary>
        /// Type edits raise only the event for the returned main formula and start no local
        /// optimization.
        /// </summary>
        public async Task OnConsolidatedCompositionConstraintTypeEdited(FormulaDataSetConsolidatedCompositionConstraintTypeArg setConsolidatedCompositionConstraintTypeArg)
        {
            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSetConsolidatedCompositionConstraintType, setConsolidatedCompositionConstraintTypeArg);
   
            if (response.Success)
            {
                var rslt = response.Result.Json.FromJson<FormulaDataSetConsolidatedCompositionConstraintTypeResult>()!;
                ConsolidatedCompositionConstraintTypeChangedEventArgs e = new ConsolidatedCompositionConstraintTypeChangedEventArgs(rslt.MainFormulaTypedId);
                ConsolidatedCompositionConstraintTypeEdited?.Invoke(this, e);
            }
        }

        public void SetConsolidatedCompositionGridFocus(INorrorelGridContext gridContext)
        {
            // Records the consolidated composition grid, which that tab's parametrics lookup uses.
            _focussedGridManager.SetConsolidatedCompositionGridFocus(gridContext);
        }

        public bool TryGetValidParametericsArgForConsolidatedCompositionTab(out RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg? parametricsArg)
        {
            // Uses the current main formula, like the other tabs.
            return _focussedGridManager.TryGetValidParametericsArgForConsolidatedCompositionTab(_formulaDetailViewModel.MainFormula, out parametricsArg);
        }

        // Nutrient Selection Tables ------------------------------------------------------------------------------------

        public bool GetTemplateMandatoryNST()
        {
            // Read from the project template that the helper holds.
            return _viewModelHelper.ProjectTemplate.MandatoryNST;
        }

        public NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables()
        {
            // The possible tables are derived from the project template by a static helper.
            return Helpers.NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_viewModelHelper.ProjectTemplate);
        }

        public event System.EventHandler<MultiblendNutrientSelectionTableSelectedEventArgs>? NutrientSelectionTableSelected;

        /// <summary>
        /// Synchronous: raises the event with the old and new table, either of which may be null,
        /// and returns a completed task without calling any shared function.
        /// </summary>
        public Task OnNutrientSelectionTableSelected(ListNutrientSelectionTable? oldValue, ListNutrientSelectionTable? newValue)
        {
            MultiblendNutrientSelectionTableSelectedEventArgs e = new MultiblendNutrientSelectionTableSelectedEventArgs(oldValue, newValue);
            NutrientSelectionTableSelected?.Invoke(this, e);
            return Task.CompletedTask;
        }

        // Analysis Tab -------------------------------------------------------------------------------------------------

        public async Task<RecipeMultiblendFormulaDetailAnalysisRowCollection> ConvertAnalysisValuesToRows(int mainRecipeId, int? nutrientSelectionTableId)
        {
            // The nutrient selection table id is optional and is passed through unchanged to the
            // build function.
            FunctionArgument argument = new RecipeMultiblendBuildFormulaDetailAnalysisRowsArg(mainRecipeId, nutrientSelectionTableId);

            return
                (await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendBuildFormulaDetailAnalysisRows,
                    argument)).Result.Json.FromJson<RecipeMultiblendFormulaDetailAnalysisRowCollection>()!;
        }

        public event System.EventHandler<NutrientValueChangedEventArgs>? NutrientConstraintValueEdited;

        /// <summary>
        /// Sets the nutrient constraint, raises an event tagged with the FormulaDetail origin, and
        /// then re-optimizes locally between the free-model abort and reschedule.
        /// </summary>
        public async Task OnNutrientConstraintValueEdited(FormulaDataSetNutrientValueArg setNutrientArg)
        {
            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSetNutrientConstraintValue,
                setNutrientArg);

            if (response.Success)
            {
                NutrientConstraintValueEdited?.Invoke(this,
                    new NutrientValueChangedEventArgs(
                        NutrientChangeOrigin.FormulaDetail,
                        setNutrientArg.MainFormulaTypedId,
                        setNutrientArg.NutrientId,
                        setNutrientArg.FieldName,
                        setNutrientArg.ConstraintTypeName,
                        setNutrientArg.NewValue));

                _viewModelHelper.AbortScheduleFreeModel();

                // The optimization response is discarded; nothing after this depends on it.
                await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendOptimizeChangeLocalNutrientConstraint,
                    new RecipeMultiblendOptimizeChangeLocalNutrientConstraintArg(
                        setNutrientArg.MainFormulaTypedId,
                        setNutrientArg.NutrientId,
                        setNutrientArg.FieldName,
                        setNutrientArg.ConstraintTypeName));

                _viewModelHelper.ScheduleFreeModel();
            }
        }

        public event System.EventHandler<NutrientSwingActiveValueChangedEventArgs>? NutrientSwingActiveValueEdited;

        public async Task OnNutrientSwingActiveValueEdited(FormulaDataSetNutrientSwingActiveValueArg setNutrientSwingActiveValueArg)
        {
            // Only recipes accept swing-active edits for nutrients, matching the material
            // swing-active rule.
            Ensure.That(setNutrientSwingActiveValueArg.MainFormulaTypedId.IsRecipe(), "Swing active can only be edited for recipes.");

            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSetNutrientSwingActiveValue, setNutrientSwingActiveValueArg);
            
            if (response.Success)
            {
                // One event carries the main formula and nutrient; no optimization follows.
                NutrientSwingActiveValueEdited?.Invoke(this, 
                    new NutrientSwingActiveValueChangedEventArgs(
                        setNutrientSwingActiveValueArg.MainFormulaTypedId, 
                        setNutrientSwingActiveValueArg.NutrientId));
            }
        }

        public void SetAnalysisGridFocus(INorrorelGridContext gridContext)
        {
            // Records the analysis grid as focused for the analysis-tab parametrics lookup.
            _focussedGridManager.SetAnalysisGridFocus(gridContext);
        }

        public bool TryGetValidParametericsArgForAnalysisTab(out RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg? parametricsArg)
        {
            // Builds the analysis-tab argument from the current main formula through the focussed
            // grid manager.
            return _focussedGridManager.TryGetValidParametericsArgForAnalysisTab(_formulaDetailViewModel.MainFormula, out parametricsArg);
        }        
    }
}
