/*
 * Backs the external sum and ratio constraint grids of a multiblend recipe by turning each grid
 * request or edit into a shared-function call, mostly through the view-model helper's
 * ExecuteFunctionPassingSharedState. Build calls deserialize the returned JSON into row
 * collections. Edit handlers raise a matching event only when the shared function reports success.
 * The view model, the helper and an optional reference constraint id are fixed at construction and
 * shared by every member. Editing a local constraint value runs in a set order: store the value,
 * notify, stop the scheduled free model, re-optimize for that constraint, then schedule the free
 * model again.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Newtonsoft.Json;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.Classes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using System.Linq;
using System;
using Norrorel.Framework;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints
{
    public class MultiblendExternalConstraintsController : IMultiblendExternalConstraintsController
    {
        private readonly RecipeMultiblendExternalConstraintsViewModel _externalConstraintsViewModel;
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        /// <summary>
        /// Null when the controller was opened without a reference constraint;
        /// HasReferenceExternalConstraint and GetExternalConstraint both branch on it.
        /// </summary>
        private readonly int? _referenceExternalConstraintId;

        private WorkingDataSet _wds;

        public MultiblendExternalConstraintsController(RecipeMultiblendExternalConstraintsViewModel materialsViewModel,
                                                       RecipeMultiblendViewModelHelper viewModelHelper,
                                                       int? referenceExternalConstraintId,
                                                       WorkingDataSet wds)
        {
            _externalConstraintsViewModel = materialsViewModel;
            _viewModelHelper = viewModelHelper;
            _referenceExternalConstraintId = referenceExternalConstraintId;
            _wds = wds;
        }

        /// <summary>
        /// Finds the project material for a material id, concentrate flag and grid dimension, and
        /// returns its detail header.
        /// </summary>
        public NorrorelTranslateToken GetProjectMaterialHeader(NorrorelTypedId materialTypedId, bool isConcentrate, int dimensionId)
        {
            // Stays null when the view model is not multi-dimensional, so the dimension is not
            // mapped at all.
            int? mappedDimensionId = null;
            if (_externalConstraintsViewModel.IsMultiDimension)
            {
                var dimensionHelper = new RecipeMultiblendDimensionHelper(_externalConstraintsViewModel.Entity);
                mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
            }

            // Only a mapped id of -1 drops the dimension and takes the first material matching the
            // id and concentrate flag. A null id (single dimension) is not -1, so it goes to Find
            // with a null dimension, as does any other mapped id, such as 3.
            var projectMaterial = mappedDimensionId == -1
                                      ? _externalConstraintsViewModel.Entity.Materials.FirstOrDefault(x => x.MaterialTypedId == materialTypedId && x.IsConcentrate == isConcentrate)
                                      : _externalConstraintsViewModel.Entity.Materials.Find(materialTypedId, isConcentrate, mappedDimensionId);

            if (projectMaterial == null)
            {
                // With no match, a new FormulaProjectMaterial is built only to supply a header.
                // The shown code never adds it to Entity.Materials.
                projectMaterial = new FormulaProjectMaterial(materialTypedId, false, mappedDimensionId);
            }

            return projectMaterial.MaterialDetailHeader;
        }

        public OptimizationType GetSolverModelOptimizationType()
        {
            return _viewModelHelper.GetSoverModelOptimizationType();
        }

        public event EventHandler<GlobalExternalSumConstraintValueChangedEventArgs> GlobalExternalSumConstraintValueEdited;

        /// <summary>
        /// Unlike the other edit handlers, this one runs the shared function on the view model's
        /// Entity itself rather than through the helper. A failed result raises no event and throws
        /// nothing here.
        /// </summary>
        public async Task OnGlobalExternalSumConstraintValueEdited(RecipeMultiblendSetGlobalExternalSumConstraintValueArg setGlobalMaterialConstraintValueArg)
        {
            var setConstraintValueResult = await _externalConstraintsViewModel.ExecuteSharedFunction<RecipeMultiblend>(SharedFunction.RecipeMultiblendSetGlobalExternalSumConstraintValue, _externalConstraintsViewModel.Entity, setGlobalMaterialConstraintValueArg);
            if (setConstraintValueResult.Success)
            {
                GlobalExternalSumConstraintValueEdited?.Invoke(this, new GlobalExternalSumConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.ConstraintId, setGlobalMaterialConstraintValueArg.SiteId, setGlobalMaterialConstraintValueArg.DimensionId, setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue));
            }
        }

        /// <summary>
        /// The rows are built first, then swapped into the caller's collection with ReplaceAll, so
        /// bound views keep the same collection instance. If the build throws, the existing rows
        /// stay untouched.
        /// </summary>
        public async Task BuildExternalSumOverviewRows(RecipeMultiblendExternalSumOverviewRowCollection externalSumRows)
        {
            RecipeMultiblendExternalSumOverviewRowCollection overviewRows;

            using (new StopWatchTimer("CreateExternalSumRows", NorrorelTrackCategory.Javascript))
            {
                overviewRows = await BuildExternalSumOverviewRows();
            }

            externalSumRows.ReplaceAll(overviewRows);
        }

        /// <summary>
        /// Mirrors the sum version for ratio rows: build, time, then ReplaceAll into the caller's
        /// collection.
        /// </summary>
        public async Task BuildExternalRatioOverviewRows(RecipeMultiblendExternalRatioOverviewRowCollection externalSumRows)
        {           
            RecipeMultiblendExternalRatioOverviewRowCollection overviewRows;

            using (new StopWatchTimer("CreateExternalSumRows", NorrorelTrackCategory.Javascript))
            {
                overviewRows = await BuildExternalRatioOverviewRows();
            }

            externalSumRows.ReplaceAll(overviewRows);
        }

        private async Task<RecipeMultiblendExternalSumOverviewRowCollection> BuildExternalSumOverviewRows()
        {
            // Only the sum build sends the current dimension; the ratio build below sends no
            // argument.
            var arg = new RecipeMultiblendBuildExternalSumOverviewRowsArg(_viewModelHelper.CurrentDimensionId);
            var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildExternalSumOverviewRows, arg);
            // Success is not checked here; the JSON payload is deserialized as is.
            return result.Result.Json.FromJson<RecipeMultiblendExternalSumOverviewRowCollection>();
        }

        private async Task<RecipeMultiblendExternalRatioOverviewRowCollection> BuildExternalRatioOverviewRows()
        {
            var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildExternalRatioOverviewRows);
            return result.Result.Json.FromJson<RecipeMultiblendExternalRatioOverviewRowCollection>();
        }

        /// <summary>
        /// Casting this to the generic interface picks which explicit implementation runs. The two
        /// implementations differ only in their row and collection type arguments, so the cast
        /// decides between sum and ratio.
        /// </summary>
        public async Task<RecipeMultiblendExternalSumDetailPerRecipeRowCollection> BuildExternalSumDetailRows(NorrorelTypedId constraintTypedId)
        {
            return await ((IMaterialDetailPerRecipeController<RecipeMultiblendExternalSumDetailPerRecipeRow, RecipeMultiblendExternalSumDetailPerRecipeRowCollection, BestmixFormulaExtraMaterialConstraintType>)this).BuildMaterialDetailPerRecipeRows(constraintTypedId);
        }

        public async Task<RecipeMultiblendExternalRatioDetailPerRecipeRowCollection> BuildExternalRatioDetailRows(NorrorelTypedId constraintTypedId)
        {
            return await ((IMaterialDetailPerRecipeController<RecipeMultiblendExternalRatioDetailPerRecipeRow, RecipeMultiblendExternalRatioDetailPerRecipeRowCollection, BestmixFormulaExtraMaterialConstraintType>)this).BuildMaterialDetailPerRecipeRows(constraintTypedId);
        }

        /// <summary>
        /// Sends only the numeric Id of the typed constraint id to the shared function and times
        /// the round trip.
        /// </summary>
        async Task<RecipeMultiblendExternalSumDetailPerRecipeRowCollection> IMaterialDetailPerRecipeController<RecipeMultiblendExternalSumDetailPerRecipeRow, RecipeMultiblendExternalSumDetailPerRecipeRowCollection, BestmixFormulaExtraMaterialConstraintType>.BuildMaterialDetailPerRecipeRows(NorrorelTypedId constraintTypedId)
        {
            using (new StopWatchTimer("BuildExternalSumDetailPerRecipeRows", NorrorelTrackCategory.Javascript))
            {
                var arg = new RecipeMultiblendBuildExternalSumDetailPerRecipeRowsArg(constraintTypedId.Id);
                var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildExternalSumDetailPerRecipeRows, arg);
                return result.Result.Json.FromJson<RecipeMultiblendExternalSumDetailPerRecipeRowCollection>();
            }
        }
        /// <summary>
        /// Ratio counterpart of the implementation above, differing only in the function and
        /// argument type.
        /// </summary>
        async Task<RecipeMultiblendExternalRatioDetailPerRecipeRowCollection> IMaterialDetailPerRecipeController<RecipeMultiblendExternalRatioDetailPerRecipeRow, RecipeMultiblendExternalRatioDetailPerRecipeRowCollection, BestmixFormulaExtraMaterialConstraintType>.BuildMaterialDetailPerRecipeRows(NorrorelTypedId constraintTypedId)
        {
            using (new StopWatchTimer("BuildExternalRatioDetailPerRecipeRows", NorrorelTrackCategory.Javascript))
            {
                var arg = new RecipeMultiblendBuildExternalRatioDetailPerRecipeRowsArg(constraintTypedId.Id);
                var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildExternalRatioDetailPerRecipeRows, arg);
                return result.Result.Json.FromJson<RecipeMultiblendExternalRatioDetailPerRecipeRowCollection>();
            }
        }

        public bool HasReferenceExternalConstraint
        {
            get { return _referenceExternalConstraintId.HasValue; }
        }

        /// <summary>
        /// Returns an already completed task holding null when there is no reference id, so callers
        /// can await both cases the same way.
        /// </summary>
        public Task<ExternalConstraint> GetExternalConstraint()
        {
            if (!_referenceExternalConstraintId.HasValue)
            {
                return Task.FromResult<ExternalConstraint>(null);
            }

            return _viewModelHelper.GetExternalConstraint(_referenceExternalConstraintId.Value);
        }

        public event EventHandler<FormulaExternalConstraintTypeChangedEventArgs> FormulaExternalConstraintTypeEdited;

        /// <summary>
        /// Copies formula id, constraint id and type name from the incoming args into the function
        /// argument. On success it raises a fresh args object carrying the same three values.
        /// </summary>
        public async Task OnFormulaExternalConstraintTypeEdited(FormulaExternalConstraintTypeChangedEventArgs setConstraintTypeEventArg)
        {
            var functionArg = new FormulaDataSetExternalMaterialConstraintTypeArg(setConstraintTypeEventArg.MainFormulaTypedId, setConstraintTypeEventArg.ConstraintId, setConstraintTypeEventArg.ConstraintTypeName);
            var setConstraintTypeResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetExternalMaterialConstraintType, functionArg);

            if (setConstraintTypeResult.Success)
            {
                FormulaExternalConstraintTypeEdited?.Invoke(this, new FormulaExternalConstraintTypeChangedEventArgs(setConstraintTypeEventArg.MainFormulaTypedId, setConstraintTypeEventArg.ConstraintId, setConstraintTypeEventArg.ConstraintTypeName));
            }
        }

        public event EventHandler<FormulaExternalConstraintValueChangedEventArgs> FormulaExternalConstraintValueEdited;

        /// <summary>
        /// Guarded by Ensure.That before anything is sent, because value edits are accepted only
        /// for recipe formulas.
        /// </summary>
        public async Task OnFormulaExternalConstraintValueEdited(FormulaExternalConstraintValueChangedEventArgs setConstraintValueEventArg)
        {
            Ensure.That(setConstraintValueEventArg.MainFormulaTypedId.IsRecipe(), "Constraints can only be edited for recipes.");

            var functionArg = new FormulaDataSetExternalMaterialConstraintValueArg(setConstraintValueEventArg.MainFormulaTypedId, setConstraintValueEventArg.ConstraintId, setConstraintValueEventArg.FieldName, setConstraintValueEventArg.NewValue);
            var setConstraintValueResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetExternalMaterialConstraintValue, functionArg);

            if (setConstraintValueResult.Success)
            {
                // Listeners are notified before the re-optimization starts.
                FormulaExternalConstraintValueEdited?.Invoke(this, new FormulaExternalConstraintValueChangedEventArgs(setConstraintValueEventArg.MainFormulaTypedId, setConstraintValueEventArg.ConstraintId, setConstraintValueEventArg.FieldName, setConstraintValueEventArg.NewValue));

                // The scheduled free-model run is stopped before the optimization call and
                // scheduled again once the call returns, bracketing the optimization. The
                // optimization's own result is not inspected.
                _viewModelHelper.AbortScheduleFreeModel();
                await _viewModelHelper.ExecuteFunctionPassingSharedState(
                    SharedFunction.RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraint,
                    new RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraintArg(
                        setConstraintValueEventArg.MainFormulaTypedId,
                        setConstraintValueEventArg.ConstraintId,
                        setConstraintValueEventArg.FieldName));
                _viewModelHelper.ScheduleFreeModel();
            }
        }

        public event EventHandler<ExternalMaterialSwingActiveValueChangedEventArgs> ExternalMaterialSwingActiveValueEdited;

        /// <summary>
        /// The caller's argument goes to the shared function unchanged, after the same recipe-only
        /// guard as value edits. The raised event carries only the formula and constraint ids, not
        /// the new value.
        /// </summary>
        public async Task OnExternalMaterialSwingActiveValueEdited(FormulaDataSetExternalMaterialSwingActiveValueArg setExternalMaterialSwingActiveValueArg)
        {
            Ensure.That(setExternalMaterialSwingActiveValueArg.MainFormulaTypedId.IsRecipe(), "Swing active can only be edited for recipes.");

            var setConstraintValueResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetExternalMaterialSwingActiveValue, setExternalMaterialSwingActiveValueArg);

            if (setConstraintValueResult.Success)
            {
                this.ExternalMaterialSwingActiveValueEdited?.Invoke(this, new ExternalMaterialSwingActiveValueChangedEventArgs(setExternalMaterialSwingActiveValueArg.MainFormulaTypedId, setExternalMaterialSwingActiveValueArg.ConstraintId));
            }
        }

        /// <summary>
        /// Fetches the value sources for a single field of a sum detail row. It then copies them
        /// onto the row properties for whichever of three field names matched.
        /// </summary>
        public async Task UpdateSourceForProductionMinimumAndStepValue(RecipeMultiblendExternalSumDetailPerRecipeRow row, string fieldName)
        {
            var arg = new RecipeMultiblendGetSourceForProductionMinimumOrStepValueArg(row.FormulaTypedId, row.MaterialTypedId, false, fieldName);
            var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetSourceForProductionMinimumOrStepValue, arg);
            var sources = result.Result.Json.FromJson<RecipeMultiblendGetSourceForProductionMinimumOrStepValueResult>();

            // The field name is matched against property names through nameof, so callers must
            // pass the row property name itself.
            if (fieldName == nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualProductionMinimum))
            {
                row.VisualProductionMinimum = sources.VisualValue;
                row.ProductionMinimumFromMaterialInfo = sources.FromMaterialInfo;
                row.ProductionMinimumFromProductionParameters = sources.FromProductionParameters;
                return;
            }

            if (fieldName == nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualCapacity))
            {
                row.VisualCapacity = sources.VisualValue;
                row.CapacityFromMaterialInfo = sources.FromMaterialInfo;
                row.CapacityFromProductionParameters = sources.FromProductionParameters;
                return;
            }

            // Only the step value has a third source, from the loading sheet.
            if (fieldName == nameof(RecipeMultiblendExternalSumDetailPerRecipeRow.VisualStepValue))
            {
                row.VisualStepValue = sources.VisualValue;
                row.StepValueFromMaterialInfo = sources.FromMaterialInfo;
                row.StepValueFromProductionParameters = sources.FromProductionParameters;
                row.StepValueFromLoadingSheet = sources.FromLoadingSheet;
                return;
            }
        }

        /// <summary>
        /// Ratio detail row overload with the same request and the same field-by-field copying as
        /// the sum overload.
        /// </summary>
        public async Task UpdateSourceForProductionMinimumAndStepValue(RecipeMultiblendExternalRatioDetailPerRecipeRow row, string fieldName)
        {
            var arg = new RecipeMultiblendGetSourceForProductionMinimumOrStepValueArg(row.FormulaTypedId, row.MaterialTypedId, false, fieldName);
            var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetSourceForProductionMinimumOrStepValue, arg);
            var sources = result.Result.Json.FromJson<RecipeMultiblendGetSourceForProductionMinimumOrStepValueResult>();

            if (fieldName == nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualProductionMinimum))
            {
                row.VisualProductionMinimum = sources.VisualValue;
                row.ProductionMinimumFromMaterialInfo = sources.FromMaterialInfo;
                row.ProductionMinimumFromProductionParameters = sources.FromProductionParameters;
                return;
            }

            if (fieldName == nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualCapacity))
            {
                row.VisualCapacity = sources.VisualValue;
                row.CapacityFromMaterialInfo = sources.FromMaterialInfo;
                row.CapacityFromProductionParameters = sources.FromProductionParameters;
                return;
            }

            if (fieldName == nameof(RecipeMultiblendExternalRatioDetailPerRecipeRow.VisualStepValue))
            {
                row.VisualStepValue = sources.VisualValue;
                row.StepValueFromMaterialInfo = sources.FromMaterialInfo;
                row.StepValueFromProductionParameters = sources.FromProductionParameters;
                row.StepValueFromLoadingSheet = sources.FromLoadingSheet;
                return;
            }
        }

        /// <summary>
        /// Asks the shared function for the local bounds of this row's formula and material, then
        /// overwrites the row's visual minimum and maximum with the result.
        /// </summary>
        public async Task UpdateBoundsForEnzyme(RecipeMultiblendExternalSumDetailPerRecipeRow row)
        {
            var arg = new RecipeMultiblendGetLocalMaterialConstraintBoundsArg(row.FormulaTypedId, row.MaterialTypedId, false);
            var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetLocalMaterialConstraintBounds, arg);
            var formulaDataResult = result.Result.Json.FromJson<RecipeMultiblendGetLocalMaterialConstraintBoundsResult>();

            row.VisualMinimum = formulaDataResult.VisualMinimum;
            row.VisualMaximum = formulaDataResult.VisualMaximum;
        }

        /// <summary>
        /// Ratio detail row overload, identical apart from the row type.
        /// </summary>
        public async Task UpdateBoundsForEnzyme(RecipeMultiblendExternalRatioDetailPerRecipeRow row)
        {
            var arg = new RecipeMultiblendGetLocalMaterialConstraintBoundsArg(row.FormulaTypedId, row.MaterialTypedId, false);
            var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetLocalMaterialConstraintBounds, arg);
            var formulaDataResult = result.Result.Json.FromJson<RecipeMultiblendGetLocalMaterialConstraintBoundsResult>();

            row.VisualMinimum = formulaDataResult.VisualMinimum;
            row.VisualMaximum = formulaDataResult.VisualMaximum;
        }

        /// <summary>
        /// True only when the project template's composition grid settings hold a SwingMin column
        /// marked visible. A missing column yields false through the null-conditional and ?? false.
        /// </summary>
        public bool ShowCompositionSwingMinConstraintColumn
        {
            get
            {
                var template = _viewModelHelper.ProjectTemplate;
                var swingMinColumn = template.TemplateSettings.FormulaCompositionGridSettings.FirstOrDefault(x => x.ColumnName == FormulaProjectCompositionGridFieldKey.SwingMin.Name);
                return swingMinColumn?.IsVisible ?? false;
            }
        }

        /// <summary>
        /// Same rule for the SwingMax column.
        /// </summary>
        public bool ShowCompositionSwingMaxConstraintColumn
        {
            get
            {
                var template = _viewModelHelper.ProjectTemplate;
                var swingMaxColumn = template.TemplateSettings.FormulaCompositionGridSettings.FirstOrDefault(x => x.ColumnName == FormulaProjectCompositionGridFieldKey.SwingMax.Name);
                return swingMaxColumn?.IsVisible ?? false;
            }
        }

        public NorrorelDomainType ForFormulaType => _viewModelHelper.Entity.ForFormulaType;

        public bool HasAccessRead => _externalConstraintsViewModel.HasAccessRead;

        public event EventHandler<EventArgs> MainFormulaEdited;

        /// <summary>
        /// Both overloads pass the row straight to the helper, which decides editability.
        /// </summary>
        public bool CanEditMainFormula(RecipeMultiblendExternalSumDetailPerRecipeRow row)
        {
            return _viewModelHelper.CanEditMainFormula(row);
        }

        public bool CanEditMainFormula(RecipeMultiblendExternalRatioDetailPerRecipeRow row)
        {
            return _viewModelHelper.CanEditMainFormula(row);
        }

        /// <summary>
        /// MainFormulaEdited is raised with EventArgs.Empty once the helper's edit completes
        /// without throwing. No result is checked first.
        /// </summary>
        public async Task EditMainFormula(ViewModelBase owner, INorrorelGridContext ownerGrid, IMultiblendRecipeRow row)
        {
            await _viewModelHelper.EditMainFormula(owner, ownerGrid, row);

            MainFormulaEdited?.Invoke(this, EventArgs.Empty);
        }
    }
}
