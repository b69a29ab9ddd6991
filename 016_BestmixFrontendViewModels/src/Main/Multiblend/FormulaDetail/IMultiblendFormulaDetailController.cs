/*
 * Controller contract behind the multiblend formula detail screen, grouped by tab: detail,
 * composition, consolidated composition and analysis. Each row-based tab has an awaited converter
 * that builds grid rows for a recipe id. It also has edit handlers that take argument objects, a
 * grid focus setter and a Try method that may yield parametrics wizard arguments. The events at
 * the end let subscribers react to edits and selections made through this controller.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail
{
    public interface IMultiblendFormulaDetailController
    {
        Task InitializeFormulaModel(int recipeId);

        // tab detail
        bool HasReferenceExternalConstraint { get; }
        /// <summary>
        /// HasReferenceExternalConstraint is a synchronous flag, while fetching the constraint
        /// itself must be awaited.
        /// </summary>
        Task<ExternalConstraint> GetExternalConstraint();
        OptimizationType GetSolverModelOptimizationType();

        // tab composition
        Task<RecipeMultiblendFormulaDetailCompositionRowCollection> ConvertCompositionValuesToRows(int recipeId);
        Task OnMaterialConstraintTypeEdited(FormulaDataSetMaterialConstraintTypeArg setConstraintTypeArg);
        /// <summary>
        /// Unlike the other edit handlers, this one returns a result object that the caller can
        /// inspect once the value has been set.
        /// </summary>
        Task<FormulaDataSetMaterialConstraintValueResult> OnMaterialConstraintValueEdited(
            FormulaDataSetMaterialConstraintValueArg setMaterialConstraintValueArg);
        Task OnMaterialSwingActiveValueEdited(FormulaDataSetMaterialSwingActiveValueArg setMaterialSwingActiveValueArg);
        Task OnNutrientSwingActiveValueEdited(FormulaDataSetNutrientSwingActiveValueArg
            setNutrientSwingActiveValueArg);
        /// <summary>
        /// Takes the whole composition as well as one row, so the update is not limited to the row
        /// passed in.
        /// </summary>
        Task UpdateConstraintValuesForAllOccurrencesOfParent(
            NorrorelTypedId mainFormulaTypedId,
            RecipeMultiblendFormulaDetailCompositionRowCollection composition,
            RecipeMultiblendFormulaDetailCompositionRow row);
        /// <summary>
        /// fieldName tells the method which field of the row the update concerns.
        /// </summary>
        Task UpdateSourceForProductionMinimumAndStepValue(RecipeMultiblendFormulaDetailCompositionRow row, string fieldName);
        /// <summary>
        /// Synchronous check on a row that a caller can make before passing the same row to
        /// EditMaterial.
        /// </summary>
        bool CanEditMaterial(RecipeMultiblendFormulaDetailCompositionRow row);
        void EditMaterial(int mainRecipeId, RecipeMultiblendFormulaDetailCompositionRow row);
        void SetCompositionGridFocus(INorrorelGridContext gridContext);
        /// <summary>
        /// Follows the Try pattern: the out argument is meaningful only when the method returns
        /// true. The consolidated composition and analysis tabs repeat this pattern.
        /// </summary>
        bool TryGetValidParametericsArgForCompositionTab(out RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg parametricsArg);

        // tab consolidated composition

        Task<RecipeMultiblendConsolidatedMaterialCompositionRowCollection>
            ConvertConsolidatedCompositionValuesToRows(int recipeId);
        Task OnConsolidatedCompositionConstraintValueEdited(
            FormulaDataSetConsolidatedCompositionConstraintValueArg setConsolidatedCompositionConstraintValueArg);
        Task OnConsolidatedCompositionConstraintTypeEdited(
            FormulaDataSetConsolidatedCompositionConstraintTypeArg
                setConsolidatedCompositionConstraintTypeArg);
        void SetConsolidatedCompositionGridFocus(INorrorelGridContext gridContext);
        bool TryGetValidParametericsArgForConsolidatedCompositionTab(
            out RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg parametricsArg);

        // tab analysis
        bool GetTemplateMandatoryNST();
        NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables();
        /// <summary>
        /// Either value may be null, so implementations must handle a table being selected for the
        /// first time or the selection being cleared.
        /// </summary>
        Task OnNutrientSelectionTableSelected(ListNutrientSelectionTable? oldValue, ListNutrientSelectionTable? newValue);
        /// <summary>
        /// The table id is nullable, matching the nullable tables passed to
        /// OnNutrientSelectionTableSelected.
        /// </summary>
        Task<RecipeMultiblendFormulaDetailAnalysisRowCollection> ConvertAnalysisValuesToRows(int mainRecipeId, int? nutrientSelectionTableId);
        Task OnNutrientConstraintValueEdited(FormulaDataSetNutrientValueArg nutrientArg);
        void SetAnalysisGridFocus(INorrorelGridContext gridContext);
        bool TryGetValidParametericsArgForAnalysisTab(out RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg parametricsArg);


        // Events

        event EventHandler<MaterialConstraintTypeChangedEventArgs>? MaterialConstraintTypeEdited;
        event EventHandler<MaterialConstraintValueChangedEventArgs>? MaterialConstraintValueEdited;
        event EventHandler<MaterialSwingActiveValueChangedEventArgs>? MaterialSwingActiveValueEdited;

        event EventHandler<ConsolidatedCompositionConstraintValueChangedEventArgs>?
            ConsolidatedCompositionConstraintValueEdited;
        event EventHandler<ConsolidatedCompositionConstraintTypeChangedEventArgs>?
            ConsolidatedCompositionConstraintTypeEdited;

        event EventHandler<MultiblendNutrientSelectionTableSelectedEventArgs>? NutrientSelectionTableSelected;
        event EventHandler<NutrientValueChangedEventArgs>? NutrientConstraintValueEdited;
        event EventHandler<NutrientSwingActiveValueChangedEventArgs>? NutrientSwingActiveValueEdited;
        
        /// <summary>
        /// The only event with no matching handler method in this contract.
        /// </summary>
        event EventHandler<EditIncludedRecipeRequestEventArgs>? EditIncludedRecipeRequested;
    }
}
