/*
 * Runs a sensitivity calculation for a multiblend recipe on the client and then turns its cost
 * figures into display values. Execute checks for a client context and a shared state object.
 * Unless the solver status marks optimization as dirty, it syncs that state, reads solver options,
 * runs the optimizer's sensitivity calculation and fills the visual fields. Global sensitivity
 * scales cost ranges on the entity's material, market, stock and transfer constraint lists by one
 * consumption conversion factor. Local sensitivity passes the data of qualifying project formulas
 * to a helper. The optimizer result is returned as JSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendCalculateSensitivity")]
    public class RecipeMultiblendCalculateSensitivity : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state arrives only through PassThroughObject, which is not serialized.
            // Outside a client context it would be missing, so this check runs before anything
            // reads it.
            Ensure.That(BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject,
                "SharedFunction RecipeMultiblendCalculateSensitivity requires RecipeMultiblendSharedState");

            // The JSON argument supplies the single-blend solver kind and the parallel flag used
            // further down.
            var jsonArgs = args.Json.FromJson<RecipeMultiblendCalculateSensitivityArg>();
            var sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
            RecipeMultiblendOptimizationResult result = null;

            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);
            // While optimization is flagged dirty, nothing is calculated or visualized, and the
            // response carries a null result.
            if (!sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Optimizing))
            {
                // Syncing comes first, so the dimension data and optimizer input read after it
                // come from the synchronized state.
                await sharedState.SyncDataForOptimization();

                var dimensionId = sharedState.CurrentDimensionId;

                var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

                var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
                // Dimension data is fetched with the unmapped current id, but project formulas are
                // looked up with the mapped id.
                var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

                var projectFormulas = dimensionHelper.GetProjectFormulas(mappedDimensionId);

                var solverOptions = SolverHelper.GetSolverOptions(Entity, sharedState.ProjectTemplate, ApplicationSettings);

                // Each option falls back when absent: the method defaults to 2, and both scale
                // factors default to the SolverHelper constants.
                var blendOptimizationMethod = SolverHelper.GetIntSolverOption("BlendOptimizationMethod", ref solverOptions) ??
                                              2;
                var blendOptimizationScaleFactor = SolverHelper
                                                       .GetIntSolverOption("BlendOptimizationScaleFactor", ref solverOptions) ??
                                                   SolverHelper.BlendOptimizationScaleFactorDefault;
                var fixedCompositionScaleFactor = SolverHelper.GetIntSolverOption("FixedCompositionScaleFactor", ref solverOptions) ??
                                                  SolverHelper.FixedCompositionScaleFactorDefault;

                result = await optimizer.CalculateSensitivity(jsonArgs.SolverKindSingleblend,
                    jsonArgs.InParallel, (BlendOptimizationMethod) blendOptimizationMethod,
                    blendOptimizationScaleFactor, fixedCompositionScaleFactor);

                // Visualization runs after the sensitivity calculation, because it converts the
                // cost figures that calculation leaves on the entity and formulas.
                await VisualizeGlobalSensitivity(Entity);

                await VisualizeLocalSensitivity(projectFormulas, dimensionData);
            }

            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(result));
        }

        private async Task VisualizeGlobalSensitivity(RecipeMultiblend recipeMultiblend)
        {
            var unitConsumptionConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
            // The factor is the unit-system value of one base consumption unit. With a factor of
            // 1000, a CostFrom of 0.5 shows as 500 and a CostUnit of 2 shows as 0.002.
            var factorConsumption =
                unitConsumptionConverter.ConvertValueFromBaseToUnitSystem(1.0);

            VisualizeGlobalConstraintsSensitivity(factorConsumption,
                recipeMultiblend.MaterialConstraints);

            VisualizeGlobalConstraintsSensitivity(factorConsumption,
                recipeMultiblend.MaterialMarketConstraints);

            // Transfer constraint lists use the variant without the IHasLowerUpperPrice
            // requirement, so only their cost fields are set.
            VisualizeGlobalSensitivity(factorConsumption,
                recipeMultiblend.MaterialMarketTransferConstraints);

            VisualizeGlobalConstraintsSensitivity(factorConsumption,
                recipeMultiblend.MaterialStockConstraints);

            VisualizeGlobalSensitivity(factorConsumption,
                recipeMultiblend.MaterialStockTransferConstraints);
        }

        private static void VisualizeGlobalSensitivity<T>(double? factorConsumption, IEnumerable<T> materialConstraints)
            where T : IHasRestrictionSensitivity
        {
            foreach (var materialConstraint in materialConstraints)
            {
                VisualizeSensitivity(factorConsumption, materialConstraint);
            }
        }

        /// <summary>
        /// Same as the plain variant, but it also copies the lower and upper price into the visual
        /// fields.
        /// </summary>
        private static void VisualizeGlobalConstraintsSensitivity<T>(double? factorConsumption,
            IEnumerable<T> materialConstraints)
            where T : IHasRestrictionSensitivity, IHasLowerUpperPrice
        {
            foreach (var materialConstraint in materialConstraints)
            {
                VisualizeSensitivity(factorConsumption, materialConstraint);
                // Prices are copied unchanged and are not scaled by the consumption factor.
                materialConstraint.VisualLowerPrice = materialConstraint.LowerPrice;
                materialConstraint.VisualUpperPrice = materialConstraint.UpperPrice;
            }
        }

        private static void VisualizeSensitivity<T>(double? factorConsumption, T materialConstraint)
            where T : IHasRestrictionSensitivity
        {
            // Range ends are multiplied while the per-unit cost is divided, since the unit sits in
            // its denominator. A null factor makes all three visual values null.
            materialConstraint.VisualCostFrom = materialConstraint.CostFrom * factorConsumption;
            materialConstraint.VisualCostTill = materialConstraint.CostTill * factorConsumption;
            materialConstraint.VisualCostUnit = materialConstraint.CostUnit / factorConsumption;
        }

        /// <summary>
        /// Only formulas that are in use, have a valid main formula, have no optimization type or
        /// the Multiblend or Singleblend type, and have Optimal status are passed on.
        /// </summary>
        private async Task VisualizeLocalSensitivity(IEnumerable<FormulaProjectFormula> projectFormulas,
            RecipeMultiblendDimensionData dimensionData)
        {
            //calculate visual local sensitivity
            var projectFormulaWithValidFormula = projectFormulas
                .Where(x => x.Use && x.IsValidMainFormula && (x.OptimizationTypeName == null ||
                                                              x.OptimizationTypeName ==
                                                              BestmixMultiblendOptimizationType.Multiblend.Name ||
                                                              x.OptimizationTypeName ==
                                                              BestmixMultiblendOptimizationType.Singleblend.Name)
                                                         && x.OptimizationStatusName ==
                                                         BestmixFormulaOptimizationStatus.Optimal.Name)
                .ToList();

            // The inner join keeps the dimension formula entries whose key matches a qualifying
            // FormulaTypedId. Unmatched entries are dropped, and a formula listed twice among the
            // project formulas yields its data twice.
            var formulaData = dimensionData.Formulas.Join(projectFormulaWithValidFormula,
                    formulas => formulas.Key,
                    optimizeFormulas => optimizeFormulas.FormulaTypedId,
                    (formulas, _) => formulas)
                .Select(x => x.Value)
                .ToList();

            var formulaDataCalculateVisualSensitivityHelper =
                new FormulaDataCalculateVisualSensitivityHelper(BusinessServices);

            // The helper receives the filtered formula data together with the dimension's full
            // formula set and its related data.
            await formulaDataCalculateVisualSensitivityHelper.CalculateVisualSensitivity(formulaData,
                dimensionData.Formulas,
                dimensionData.DimensionFormulaRelatedData);
        }
    }
}
