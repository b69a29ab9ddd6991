/*
 * Runs only in a client context and reads the multiblend shared state from the pass-through object
 * and a nullable nutrient selection table id from the integer argument. It syncs that state, loads
 * the current dimension's data and main formulas, and initializes recipe models on a
 * FormulaDataHelper from them together with the shared constraints and nutrients. It then may
 * fetch recalculated analyses to compare with production. It returns one overview row for each
 * nutrient of the entity, and every row gets the same main formulas and the same comparison
 * dictionary, which may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Builds the <see cref="RecipeMultiblendNutrientOverviewRowCollection"/> for
/// <see cref="RecipeMultiblend.NutrientOverviewRows" />
/// </summary>
/// <remarks>
/// RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire
/// </remarks>
[ExecutesSharedFunction("RecipeMultiblendBuildNutrientOverviewRows")]
public sealed class RecipeMultiblendBuildNutrientOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // shared state NOT send over the line, client side only
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        // Both guards run before the cast below, so a server call or a missing shared state fails
        // with a named message instead of surfacing later as a null reference.
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildNutrientOverviewRows)} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        // Kept nullable and forwarded unchanged as the table id for the production comparison. It
        // is not used anywhere else.
        var nutrientSelectionTableId = args.Int;

        // Awaited before any dimension data or formulas are read, so every read below sees the
        // synced state.
        await sharedState.SyncDataForOptimization();

        var currentDimensionId = sharedState.CurrentDimensionId;
        var recipeDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

        // The sync has already been done above, so the main formulas are read here without syncing
        // again.
        var mainFormulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(Entity, currentDimensionId);

        var formulaDataHelper = new FormulaDataHelper(BusinessServices);
        await formulaDataHelper.InitializeRecipeModels(
            Entity,
            mainFormulas,
            recipeDimensionData.Formulas,
            sharedState.GlobalFormulaRelatedData,
            recipeDimensionData.DimensionFormulaRelatedData,
            sharedState.ExternalConstraintsById,
            sharedState.INutrientsById,
            false
        );

        // calculated analysis per main formula, for comparing with production
        var linkedProductRecalculatedAnalysisByMainFormulaTypedId =
            await GetLinkedProductRecalculatedAnalysisByMainFormulaTypedId(
                sharedState, mainFormulas, nutrientSelectionTableId
            );

        // result
        return FunctionResponse.Ok(
            new RecipeMultiblendNutrientOverviewRowCollection(
                Entity.Nutrients.Select(nutrient =>
                    new RecipeMultiblendNutrientOverviewRow(
                        nutrient,
                        mainFormulas,
                        linkedProductRecalculatedAnalysisByMainFormulaTypedId
                    )
                )
            )
        );
    }

    /// <summary>
    /// Returns null unless compare-with-production is enabled and results count as loaded. The null
    /// then goes unchanged into every nutrient row.
    /// </summary>
    private async Task<Dictionary<NorrorelTypedId, List<CompareFormulaAnalysis>>?> GetLinkedProductRecalculatedAnalysisByMainFormulaTypedId(
        RecipeMultiblendSharedState sharedState,
        List<FormulaData> mainFormulas,
        int? nutrientSelectionTableId
    )
    {
        Dictionary<NorrorelTypedId, List<CompareFormulaAnalysis>>? linkedProductRecalculatedAnalysisByMainFormulaTypedId = null;

        var isCompareAnalysisEnabled = RecipeMultiblendDataHelper.CheckCompareAnalysisWithProduction(BusinessServices.Context.Permissions, Entity);
        // True when the optimization status is anything other than Loaded, or when it is Loaded
        // and UsesLoadedResults is set. For example, status Loaded with UsesLoadedResults false
        // gives false, so no analysis is fetched.
        var hasLoadedResults = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded
            || sharedState.UsesLoadedResults;

        if (isCompareAnalysisEnabled && hasLoadedResults)
        {
            // A new helper instance, separate from the one prepared in Execute. It receives the
            // shared state directly.
            var formulaDataHelper = new FormulaDataHelper(BusinessServices);
            // calculated analysis for the requested nutrient selection table
            linkedProductRecalculatedAnalysisByMainFormulaTypedId =
                await formulaDataHelper.GetCalculatedAnalysisForCompareWithProduction(
                    Entity,
                    mainFormulas,
                    sharedState.CurrentDimensionId,
                    nutrientSelectionTableId,
                    sharedState
                );
        }

        return linkedProductRecalculatedAnalysisByMainFormulaTypedId;
    }
}
