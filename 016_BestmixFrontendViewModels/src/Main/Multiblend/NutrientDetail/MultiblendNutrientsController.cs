/*
 * Serves the multiblend nutrient detail view by running shared functions through the view model
 * helper, which passes the shared state, and turning their JSON results into row collections. An
 * edit to a nutrient constraint or a swing-active value is first applied through a shared function
 * and is announced through an event only if that succeeds. A constraint edit also re-optimizes,
 * between aborting and rescheduling the free model. Grid focus and the parametrics wizard argument
 * are handed to one focussed-grid manager that lives as long as the controller. Template-driven
 * answers read the helper's project template, cast to the formula template type.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.NutrientDetail
{
    public class MultiblendNutrientsController : IMultiblendNutrientsController
    {
        private readonly RecipeMultiblendNutrientsViewModel _nutrientsViewModel;
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        /// <summary>
        /// Fixed at construction; both HasReferenceExternalConstraint and GetExternalConstraint
        /// depend only on whether it has a value.
        /// </summary>
        private readonly Int32? _referenceExternalConstraintId;
        
        /// <summary>
        /// Created once in the constructor and kept for the controller's lifetime, so the grid
        /// remembered on first focus stays remembered across all later calls.
        /// </summary>
        private MultiblendNutrientsFocussedGridManager _focussedGridManager;

        public MultiblendNutrientsController(RecipeMultiblendNutrientsViewModel recipeMultiblendNutrientsViewModel, RecipeMultiblendViewModelHelper viewModelHelper, Int32? referenceExternalConstraintId)
        {
            _nutrientsViewModel = recipeMultiblendNutrientsViewModel;
            _viewModelHelper = viewModelHelper;
            _referenceExternalConstraintId = referenceExternalConstraintId;

            _focussedGridManager = new MultiblendNutrientsFocussedGridManager();
        }

        public Boolean HasReferenceExternalConstraint => _referenceExternalConstraintId.HasValue;

        public Task<ExternalConstraint?> GetExternalConstraint()
        {
            // Without an id the method completes with a null result and never calls the helper, so
            // callers can await it either way.
            if (!_referenceExternalConstraintId.HasValue)
            {
                return Task.FromResult<ExternalConstraint?>(null);
            }

            return _viewModelHelper.GetExternalConstraint(_referenceExternalConstraintId.Value);
        }

        // USEDLOC 
        public Boolean GetTemplateMandatoryNST()
        {
            // The project template must be a FormulaProjectTemplate, otherwise this hard cast
            // throws InvalidCastException; the swing column properties below rely on the same
            // cast.
            return ((FormulaProjectTemplate) _viewModelHelper.ProjectTemplate).MandatoryNST;
        }

        // USEDLOC 
        public NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables()
        {
            return NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables((IHasNutrientSelectionTableSelection) _viewModelHelper.ProjectTemplate);
        }

        // USEDLOC 
        public async Task CalculateAnalysisValues()
        {
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendCalculateAnalysisValues, null);
        }

        // USEDLOC 
        public async Task<RecipeMultiblendNutrientOverviewRowCollection> BuildNutrientOverviewRows(Int32? nutrientSelectionTableId)
        {
            // Nutrients are refreshed in shared state before the overview rows are built, so the
            // rows are computed from refreshed values; swapping these two awaited calls would
            // build rows from the state before the refresh.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendRefreshNutrients, null);
            var rowsFunctionResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildNutrientOverviewRows, new FunctionArgument { Int = nutrientSelectionTableId });
            // The shared function hands its rows back as JSON, deserialized here; the
            // null-forgiving operators only silence the compiler, so no null check is made on the
            // JSON or on the deserialized collection.
            return rowsFunctionResult.Result.Json!.FromJson<RecipeMultiblendNutrientOverviewRowCollection>()!;
        }

        // USEDLOC 
        public async Task<RecipeMultiblendNutrientDetailRowCollection> BuildNutrientDetailRows(int rowNutrientId, BestmixFormulaNutrientValueType rowNutrientValueType, Int32? nutrientSelectionTableId)
        {
            // The value type travels by its Name string rather than as the enum object, together
            // with the nutrient id and the optional selection table id.
            var rowsFunctionResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildNutrientDetailRows, new RecipeMultiblendNutrientDetailArg(rowNutrientId, rowNutrientValueType.Name, nutrientSelectionTableId));
            return rowsFunctionResult.Result.Json!.FromJson<RecipeMultiblendNutrientDetailRowCollection>()!;
        }

        // USEDLOC 
        public event EventHandler<MultiblendNutrientSelectionTableSelectedEventArgs>? NutrientSelectionTableSelected; 

        // USEDLOC 
        public Task OnNutrientSelectionTableSelected(ListNutrientSelectionTable? oldValue, ListNutrientSelectionTable? newValue)
        {
            // Only raises the event; no shared function runs here, so any reload is left to
            // subscribers. A completed task is returned so awaiting callers need no special case.
            NutrientSelectionTableSelected?.Invoke(this, new MultiblendNutrientSelectionTableSelectedEventArgs(oldValue, newValue));
            return Task.CompletedTask;
        }

        // USEDLOC 
        public OptimizationType GetSolverModelOptimizationType()
        {
            return _viewModelHelper.GetSoverModelOptimizationType();
        }

        // USEDLOC 
        public event EventHandler<NutrientValueChangedEventArgs>? NutrientConstraintValueEdited;
        
        /// <remarks> See <see cref="SharedFunction.RecipeMultiblendSetNutrientConstraintValue"/> for details. This triggers the sub editor to refresh as well, which in this context is the NST Local Constraints dialog </remarks>
        // USEDLOC 
        public async Task OnNutrientConstraintValueEdited(FormulaDataSetNutrientValueArg setNutrientArg)
        {
            var setNutrientResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetNutrientConstraintValue, setNutrientArg);
            // If setting the value fails, no event is raised and no optimization or free-model
            // rescheduling happens.
            if (setNutrientResult.Success)
            {
                // Subscribers are told of the edit before optimization starts; NutrientDetail as
                // origin lets them tell this edit apart from edits made elsewhere.
                NutrientConstraintValueEdited?.Invoke(this, new NutrientValueChangedEventArgs(NutrientChangeOrigin.NutrientDetail, setNutrientArg.MainFormulaTypedId, setNutrientArg.NutrientId, setNutrientArg.FieldName, setNutrientArg.ConstraintTypeName, setNutrientArg.NewValue));

                // The scheduled free model is aborted before the optimize call and scheduled again
                // only after that call has been awaited, so scheduling happens from the state the
                // optimization leaves behind.
                _viewModelHelper.AbortScheduleFreeModel();
                await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimizeChangeLocalNutrientConstraint, new RecipeMultiblendOptimizeChangeLocalNutrientConstraintArg(setNutrientArg.MainFormulaTypedId, setNutrientArg.NutrientId, setNutrientArg.FieldName, setNutrientArg.ConstraintTypeName));
                _viewModelHelper.ScheduleFreeModel();
            }
        }

        // USEDLOC 
        public event EventHandler<NutrientSwingActiveValueChangedEventArgs>? NutrientSwingActiveValueEdited;

        // USEDLOC 
        public event EventHandler<EventArgs>? MainFormulaEdited;

        /// <remarks> See <see cref="SharedFunction.RecipeMultiblendSetNutrientSwingActiveValue"/> for details. </remarks>
        // USEDLOC 
        public async Task OnNutrientSwingActiveValueEdited(FormulaDataSetNutrientSwingActiveValueArg setNutrientSwingActiveValueArg)
        {
            // Checked before any shared function runs, so a non-recipe formula id never reaches
            // the swing-active shared function.
            Ensure.That(setNutrientSwingActiveValueArg.MainFormulaTypedId.IsRecipe(), "Swing active can only be edited for recipes.");

            var setNutrientResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetNutrientSwingActiveValue, setNutrientSwingActiveValueArg);
            if (setNutrientResult.Success)
            {
                // Unlike a constraint edit, a successful swing-active edit triggers no
                // re-optimization and leaves the free model schedule alone.
                NutrientSwingActiveValueEdited?.Invoke(this, new NutrientSwingActiveValueChangedEventArgs(setNutrientSwingActiveValueArg.MainFormulaTypedId, setNutrientSwingActiveValueArg.NutrientId));
            }
        }

        // USEDLOC 
        public Boolean ShowAnalysisSwingMinConstraintColumn => ((FormulaProjectTemplate) _viewModelHelper.ProjectTemplate).TemplateSettings.FormulaCompositionGridSettings.FirstOrDefault(x => x.ColumnName == FormulaProjectAnalysisGridFieldKey.SwingMin.Name)?.IsVisible ?? false;

        // USEDLOC 
        public Boolean ShowAnalysisSwingMaxConstraintColumn => ((FormulaProjectTemplate) _viewModelHelper.ProjectTemplate).TemplateSettings.FormulaCompositionGridSettings.FirstOrDefault(x => x.ColumnName == FormulaProjectAnalysisGridFieldKey.SwingMax.Name)?.IsVisible ?? false;

        // USEDLOC 
        public NorrorelDomainType ForFormulaType => _viewModelHelper.Entity.ForFormulaType;

        // USEDLOC 
        public Boolean HasAccessRead => _nutrientsViewModel.HasAccessRead;
        
        // USEDLOC 
        public void SetGridFocus(INorrorelGridContext gridContext)
        {
            // The manager keeps only the first grid context it receives, so calls after the first
            // have no effect.
            _focussedGridManager.SetGridFocus(gridContext);
        }
        
        // USEDLOC 
        public Boolean TryGetValidParametericsArg(out RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg? parametricsArg)
        {
            // The result reflects the first focused grid's current selection, evaluated at call
            // time.
            return _focussedGridManager.TryGetValidParametericsArg(out parametricsArg);
        }
        
        // USEDLOC 
        public Boolean CanEditMainFormula(IMultiblendRecipeRow row)
        {
            return _viewModelHelper.CanEditMainFormula(row);
        }

        // USEDLOC 
        public async Task EditMainFormula(ViewModelBase owner, INorrorelGridContext ownerGrid, IMultiblendRecipeRow row)
        {
            // Null when no nutrient selection table is chosen; the id is passed along so the
            // helper's edit gets the table currently selected in the view.
            var selectedNstId = _nutrientsViewModel.NutrientSelectionTable?.Id;
            await _viewModelHelper.EditMainFormula(owner, ownerGrid, row, selectedNstId);
            
            // Raised once the helper's edit has been awaited, with no check of its outcome.
            MainFormulaEdited?.Invoke(this, EventArgs.Empty);
        }
    }
}
