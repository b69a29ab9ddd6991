/*
 * Runs a parametric optimization on a cloned formula: for each step value it writes that value
 * into a material price, a material composition limit or a nutrient limit through a set-value
 * shared function, reoptimizes with the FormulaOptimize shared function, and snapshots the total
 * price, composition, chosen material amount, analysis and nutrient constraints. Steps come from a
 * precomputed from/till/step list or, when that list is empty, from the sensitivity price range
 * the optimizer leaves on the material constraint, and the list is then filled as the loop runs.
 * The loop stops when no further step is reported, a call fails, or the optimizer reports
 * infeasibility. The snapshots are then turned into a composition grid and an analysis grid, which
 * are returned as JSON.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Parametrics.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Optimize a formula based on a parameter.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.FormulaOptimizeParametrics))]
public class FormulaOptimizeParametrics : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
    /// <summary>
    /// Next step value in sensitivity mode, written by one ExecuteParametricsForIteration call and
    /// read by the next; iteration 0 ignores it and starts from From, so a value left by an earlier
    /// run does not leak into a new one.
    /// </summary>
    private double _dynamicStepValue;

    /// <summary>
    /// Drives the step loop, keeping parallel lists with one entry per successful step; the lists
    /// are only appended in the success branch, so their counts match.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        using StopWatchTimer sw = new StopWatchTimer(nameof(FormulaOptimizeParametrics) + " END", NorrorelTrackCategory.SharedFunction);
        sw.IntermediateResult($"{nameof(FormulaOptimizeParametrics)} START");

        // Initialize variables.
        FormulaOptimizationParametricsArg parametricsArg = args.Json!.FromJson<FormulaOptimizationParametricsArg>()!; // Function argument.
        // A FormulaCache handed in as the pass-through object takes precedence; otherwise the
        // entity's own cache is used, and it is passed on to every optimize call.
        FormulaCache formulaCache = args.PassThroughObject as FormulaCache ?? Entity.FormulaRelatedData.FormulaCache;
        // Every set-value and optimize call below mutates this clone, so the Entity itself keeps
        // its values across all steps.
        Domain.DomainObjects.Formulas.Formula mainFormula = NorrorelCloner.Clone(Entity)!; // Formula cloned from Entity. This Formula is changed in this method.
        // Selected once; the material amount per step is read from this formula, while prices,
        // compositions and analyses are read from mainFormula.
        Domain.DomainObjects.Formulas.Formula formula = mainFormula.GetSelfOrSubFormula(parametricsArg.ParentFormulaTypedId)!; // Formula as indicated in the function argument.
        // When any included sub formula is a concentrate, each step's composition is recorded in
        // concentrate form.
        bool isConcentrate = mainFormula.IncludedSubFormulas.Any(x => ((Domain.DomainObjects.Formulas.Formula)x).IsConcentrate);
        // Captured before any optimization so the grid's material order does not follow sequence
        // changes made during the steps.
        List<MaterialConstraint> orderedMaterialConstraints = mainFormula.MaterialConstraints.OrderBy(x => x.Sequence).ToList(); // Storing the order of the materials before optimizing. This order is used to sort the material rows in the grid.
        // An empty result switches to sensitivity mode, where this same list object is passed to
        // ExecuteParametricsForIteration and extended there with each step value.
        List<double> stepValues = parametricsArg.FromTillStep.CalculateStepValues(); // Calculate all step values.
        bool calculateStepsThroughSensitivity = stepValues.IsNullOrEmpty();

        // Initialize return values.
        List<double?> stepTotalPrices = new List<double?>(); // Total price of the formula after optimization for every parameter value.
        List<CompositionValueCollection> stepCompositions = new List<CompositionValueCollection>(); // Cloned compositions based on the different variables in the parametric steps.
        List<double?> stepMaterialAmount = new List<double?>(); // List containing the amount of the given material for different variables in the outer loop iteration.
        List<IHasAnalysis> stepAnalysis = new List<IHasAnalysis>(); // Cloned analysis bases containing the analysis for different variables in the outer loop iteration.
        List<NutrientConstraintCollection> stepNutrientConstraints = new List<NutrientConstraintCollection>(); // Cloned nutrient constraints based on the different variables in the parametric steps.

        // Counts successful steps only; it indexes stepValues in fixed-step mode and tells
        // sensitivity mode whether to start from From.
        int iteration = 0;
        FunctionResponse response;
        do
        {
            // Each target kind chooses the set-value shared function, the argument builder and the
            // decimals used to round recorded step values in sensitivity mode: 2 for a price, 4
            // for a composition limit, the nutrient's own decimals for an analysis limit; 0.001 is
            // the minimum distance past the last sensitivity bound.
            if (parametricsArg.ParametricsTargetName == BestmixFormulaParametricsTarget.MaterialPrice.Name)
            {
                response = await ExecuteParametricsForIteration(mainFormula, stepValues, iteration, calculateStepsThroughSensitivity,
                    parametricsArg, formulaCache, 0.001, SharedFunction.FormulaSetMaterialPrice,
                    CreateMaterialPriceArgument, 2);
            }
            else if (BestmixFormulaParametricsTarget.IsCompositionType(parametricsArg.ParametricsTargetName))
            {
                response = await ExecuteParametricsForIteration(mainFormula, stepValues, iteration, calculateStepsThroughSensitivity,
                    parametricsArg, formulaCache, 0.001, SharedFunction.FormulaSetMaterialValue,
                    CreateCompositionConstraintArgument, 4);
            }
            else if (BestmixFormulaParametricsTarget.IsAnalysisType(parametricsArg.ParametricsTargetName))
            {
                response = await ExecuteParametricsForIteration(mainFormula, stepValues, iteration, calculateStepsThroughSensitivity,
                    parametricsArg, formulaCache, 0.001, SharedFunction.FormulaSetNutrientValue,
                    CreateAnalysisConstraintArgument, parametricsArg.NutrientNumberOfDecimals);
            }
            else
            {
                // Reached for any target name that is neither the material price nor a composition
                // or analysis type.
                throw new NotImplementedException("ParametricsTarget");
            }

            // An infeasible optimum still comes back as a successful response, so it is checked
            // separately; no snapshot is taken for it.
            bool infeasible = InfeasibleSolution(response);
            if (response.Success && !infeasible)
            {
                // With an absolute composition the on-top total price is recorded, otherwise the
                // price on product.
                stepTotalPrices.Add(mainFormula.HasAbsoluteComposition ?
                    mainFormula.VisualTotalPriceOnTop.VisualValue.ToNullableDouble() : mainFormula.VisualTotalPriceOnProduct);
                // The formula is converted to concentrate form only long enough to clone its
                // composition, then restored so the next step optimizes the original structure.
                if (isConcentrate)
                {
                    (MaterialConstraintCollection constraints, CompositionValueCollection composition, CompositionRemarkValueCollection compositionRemarks) = FormulaHelper.ConvertSubRecipe2Concentrate(mainFormula, true);
                    stepCompositions.Add(NorrorelCloner.Clone(mainFormula.Composition)!);
                    FormulaHelper.RestoreConstraints(mainFormula, constraints, composition, compositionRemarks);
                }
                else
                {
                    stepCompositions.Add(NorrorelCloner.Clone(mainFormula.Composition)!);
                }

                // Only filled when a material is chosen, so this list can stay empty while the
                // others grow.
                if (parametricsArg.MaterialTypedId != null)
                {
                    double? materialAmount = formula.Composition.Find(parametricsArg.MaterialTypedId, parametricsArg.IsConcentrate).AmountAbsolute;
                    stepMaterialAmount.Add(materialAmount);
                }

                // Snapshot of the analysis settings with a cloned Analysis, since later steps
                // overwrite the formula's values; CalculateAnalysisRows computes display values
                // from these snapshots.
                var hasAnalysis = new Domain.DomainObjects.Formulas.HasAnalysis(mainFormula.AnalysisBase, mainFormula.PerBaseForAnalysisUnit,
                    mainFormula.AnalysisBaseValue, mainFormula.ReferenceNutrientBase, mainFormula.ReferenceNutrientId,
                    mainFormula.ReferenceNutrientValue, mainFormula.Density, NorrorelCloner.Clone(mainFormula.Analysis)!);
                stepAnalysis.Add(hasAnalysis);

                stepNutrientConstraints.Add(NorrorelCloner.Clone(mainFormula.NutrientConstraints)!);

                iteration++;
            }

            // On failure or infeasibility the loop ends after the steps collected so far; a
            // successful but infeasible response still builds the grids from those steps below.
            if (!response.Success || infeasible)
            {
                break;
            }
        } while (response.Result.Bool == true);

        // A failed response is returned as is, without grids.
        if (response.Success)
        {
            // Calculate the grid rows to show.
            FormulaParametricsOptimizationCompositionRowCollection compositionRows = CalculateCompositionRows(
                stepValues, stepTotalPrices, stepCompositions, orderedMaterialConstraints);
            FormulaParametricsOptimizationAnalysisRowCollection analysisRows = await CalculateAnalysisRows(stepValues, stepAnalysis,
                stepNutrientConstraints, mainFormula.HasAbsoluteComposition, mainFormula.HasInvalidReferenceNutrient, BusinessServices);

            FormulaOptimizationParametricsResult result = new FormulaOptimizationParametricsResult(
                stepTotalPrices.Count, stepValues, compositionRows, analysisRows, stepMaterialAmount);

            response = FunctionResponse.Ok(new FunctionArgument().WithJsonObject(result));
        }

        return response;
    }

    /// <summary>
    /// Reads the optimize result JSON and reports true only when its error token is the
    /// infeasible-optimization token; a response without JSON counts as feasible.
    /// </summary>
    private static bool InfeasibleSolution(FunctionResponse response)
    {
        if (response.Result.Json is null)
        {
            return false;
        }

        TokenWithParameters? error = response.Result.Json.FromJson<FormulaOptimizeResult>()!.ErrorToken;
        return error != null && (error.Token == BestmixToken.ErrMsg_OptimizeInfeasible.Name);
    }

    /// <summary>
    /// Applies one step value to mainFormula, reoptimizes, and returns the optimize response with
    /// its Bool set to whether another step should follow. Any NorrorelException, including one
    /// thrown by an argument builder for an unsupported target, becomes a failed response carrying
    /// its message token; other exceptions propagate.
    /// </summary>
    private async Task<FunctionResponse> ExecuteParametricsForIteration(Domain.DomainObjects.Formulas.Formula mainFormula,
        List<double> stepValues, int iteration, bool calculateStepsThroughSensitivity, FormulaOptimizationParametricsArg parametricsArg, FormulaCache? formulaCache,
        double minimumChange, NorrorelSharedFunction setValueExecutor, Func<FormulaOptimizationParametricsArg, double, object> createArgumentMethod, int defaultNrOfDecimals)
    {
        try
        {
            FunctionResponse sharedFunctionResult;
            if (!calculateStepsThroughSensitivity)
            {
                // Fixed-step mode: the value is taken from the precomputed list by iteration.
                double stepValue = stepValues[iteration];
                object setValueArgument = createArgumentMethod(parametricsArg, stepValue);
                await ExecuteSharedFunction(setValueExecutor, mainFormula, new FunctionArgument().WithJsonObject(setValueArgument));

                FunctionArgument argument = new FunctionArgument().WithJsonObject(new FormulaOptimizeArg(SubOptimal.Continue, calculateStepsThroughSensitivity, false, false,
                    parametricsArg.AutomaticRunEvaluationEquation, parametricsArg.AutomaticRunFinancialEquation, null, null)).WithPassThroughObject(formulaCache);
                // The continue flag is true until the last entry; for 3 step values, iterations 0
                // and 1 continue and iteration 2 stops.
                sharedFunctionResult = (await ExecuteSharedFunction(SharedFunction.FormulaOptimize, mainFormula, argument)).WithBool(
                    iteration < stepValues.Count - 1);
            }
            else
            {
                // The direction decides which sensitivity bound is read and whether the next step
                // is clamped with Min or Max.
                bool incremental = parametricsArg.FromTillStep.From < parametricsArg.FromTillStep.Till;
                double stepValue = iteration == 0 ? parametricsArg.FromTillStep.From : _dynamicStepValue;
                // The recorded value is rounded for display while the unrounded value is applied
                // to the formula.
                stepValues.Add(stepValue.Round(defaultNrOfDecimals));

                object setValueArgument = createArgumentMethod(parametricsArg, stepValue);
                await ExecuteSharedFunction(setValueExecutor, mainFormula, new FunctionArgument().WithJsonObject(setValueArgument));

                // The sensitivity flag passed here is true, and the constraint's visual upper or
                // lower price read below is what drives the next step.
                FunctionArgument argument = new FunctionArgument().WithJsonObject(new FormulaOptimizeArg(SubOptimal.Continue, calculateStepsThroughSensitivity, false, false,
                    parametricsArg.AutomaticRunEvaluationEquation, parametricsArg.AutomaticRunFinancialEquation, null, null)).WithPassThroughObject(formulaCache);
                FunctionResponse result = await ExecuteSharedFunction(SharedFunction.FormulaOptimize, mainFormula, argument);

                // Re-fetched after optimizing so the bounds read come from the optimized formula.
                MaterialConstraint materialConstraint = mainFormula.GetSelfOrSubFormula(parametricsArg.ParentFormulaTypedId)!.MaterialConstraints.Find(
                    parametricsArg.MaterialTypedId, parametricsArg.IsConcentrate)!;
                double? lastSensitivity = incremental ? materialConstraint.VisualUpperPrice : materialConstraint.VisualLowerPrice;
                if (lastSensitivity != null)
                {
                    // Steps just past the bound by minimumChange, clamped to Till; e.g. From 10,
                    // Till 20 and an upper price of 12.5 give a next step of min(20, 12.501) =
                    // 12.501, and for From 20, Till 10 a lower price of 15 gives max(10, 14.999) =
                    // 14.999.
                    _dynamicStepValue = incremental ? Math.Min(parametricsArg.FromTillStep.Till, (double)lastSensitivity.Value + minimumChange) :
                        Math.Max(parametricsArg.FromTillStep.Till, (double)lastSensitivity.Value - minimumChange);
                }
                else
                {
                    // Without a bound the next step jumps straight to Till, which makes that the
                    // final step.
                    _dynamicStepValue = parametricsArg.FromTillStep.Till;
                }

                // The loop continues until the applied step equals Till within tolerance, so Till
                // itself is always optimized as the last step.
                bool continueIteration = stepValue.IsNotEqualToWithinTolerance(parametricsArg.FromTillStep.Till);

                sharedFunctionResult = result.WithBool(continueIteration);
            }

            return sharedFunctionResult;
        }
        catch (NorrorelException ex)
        {
            return FunctionResponse.Fail(ex.MessageToken);
        }
    }

    /// <summary>
    /// Builds the set-material-value argument that writes the step value into the composition limit
    /// field named by the target.
    /// </summary>
    private object CreateCompositionConstraintArgument(FormulaOptimizationParametricsArg parametricsArg, double stepValue)
    {
        FormulaMaterialArg materialArg = new FormulaMaterialArg(parametricsArg.ParentFormulaTypedId, parametricsArg.MaterialTypedId, parametricsArg.IsConcentrate);
        string fieldName = GetConstraintFieldName(parametricsArg.ParametricsTargetName);

        FormulaSetMaterialValueArg argument = new FormulaSetMaterialValueArg(materialArg, fieldName, stepValue, false, false, true,
            false, false, false, true, true, true);

        return argument;
    }

    /// <summary>
    /// Builds the set-nutrient-value argument for the chosen nutrient in the total analysis set,
    /// writing the step value into the limit field named by the target.
    /// </summary>
    private object CreateAnalysisConstraintArgument(FormulaOptimizationParametricsArg parametricsArg, double stepValue)
    {
        string fieldName = GetConstraintFieldName(parametricsArg.ParametricsTargetName);

        FormulaSetNutrientValueArg argument = new FormulaSetNutrientValueArg(BestmixAnalysisSet.Total.Name, parametricsArg.NutrientId,
            fieldName, parametricsArg.NutrientValueTypeName, stepValue);

        return argument;
    }

    /// <summary>
    /// Builds the set-material-price argument that writes the step value into the VisualPrice field
    /// of the chosen material.
    /// </summary>
    private object CreateMaterialPriceArgument(FormulaOptimizationParametricsArg parametricsArg, double stepValue)
    {
        FormulaMaterialArg materialArg = new FormulaMaterialArg(parametricsArg.ParentFormulaTypedId, parametricsArg.MaterialTypedId, parametricsArg.IsConcentrate);

        FormulaSetMaterialPriceArg argument = new FormulaSetMaterialPriceArg(materialArg, stepValue, "VisualPrice", false, false);

        return argument;
    }

    /// <summary>
    /// Calculates the composition rows that need to be displayed on the screen that executes this function.
    /// </summary>
    private static FormulaParametricsOptimizationCompositionRowCollection CalculateCompositionRows(
        List<double> stepValues, List<double?> stepTotalPrices, List<CompositionValueCollection> stepCompositions,
        List<MaterialConstraint> orderedMaterialConstraints)
    {
        // Prices and compositions are appended together per successful step, so the counts must
        // match.
        if (stepTotalPrices.Count != stepCompositions.Count)
        {
            throw new ArgumentException("The collections need be of same size.");
        }

        FormulaParametricsOptimizationCompositionRowCollection compositionRows = new FormulaParametricsOptimizationCompositionRowCollection();
        // Any empty input yields an empty collection, without even the top row.
        if (stepValues.IsNullOrEmpty() || stepTotalPrices.IsNullOrEmpty() || stepCompositions.IsNullOrEmpty())
        {
            return compositionRows;
        }

        // The top row holds, per step, the step value and the total price.
        FormulaParametricsOptimizationCompositionRow topRow = new FormulaParametricsOptimizationCompositionRow()
        {
            IsTopRow = true
        };

        compositionRows.Add(topRow);

        // Material rows are taken from the first step's composition only.
        CompositionValueCollection firstComposition = stepCompositions.First();
        HashSet<MaterialTypedIdWithIsConcentrate> materialTypedIdWithIsConcentrates = new HashSet<MaterialTypedIdWithIsConcentrate>(
            firstComposition.Select(x => new MaterialTypedIdWithIsConcentrate(x.MaterialTypedId, x.IsConcentrate, false, x.IsActiveProduct)));
        // Materials keep the constraint sequence captured before optimizing; Union then appends
        // composition materials absent from that order, dropping duplicates by the type's
        // equality.
        IEnumerable<MaterialTypedIdWithIsConcentrate> rowList = orderedMaterialConstraints.Select(x =>
            new MaterialTypedIdWithIsConcentrate(x.MaterialTypedId, x.IsConcentrate, x.IsEnzyme, x.IsActiveProduct))
            .Where(x => materialTypedIdWithIsConcentrates.Contains(x)).Union(materialTypedIdWithIsConcentrates);

        // Every material row shows 4 decimals.
        compositionRows.AddRange(rowList.Select(x => new FormulaParametricsOptimizationCompositionRow(x.MaterialTypedId, x.IsConcentrate, x.IsEnzyme, x.IsActiveProduct)
        { NrOfDecimals = 4 }));
        for (int i = 0; i < stepTotalPrices.Count; i++)
        {
            // Step i's value labels column i in both the top row and every material row.
            double sensitivityDisplayValue = stepValues[i];
            topRow.CompositionValues.Add(new FormulaParametricsOptimizationCompositionValue(sensitivityDisplayValue, stepTotalPrices[i]!));

            // Skip(1) passes over the top row added first.
            foreach (FormulaParametricsOptimizationCompositionRow compositionRow in compositionRows.Skip(1))
            {
                // A material missing from this step's composition gives a null value for that
                // cell.
                CompositionValue? compositionValue = stepCompositions[i].Find(compositionRow.MaterialTypeName, compositionRow.MaterialId, compositionRow.IsConcentrate);
                compositionRow.CompositionValues.Add(new FormulaParametricsOptimizationCompositionValue(sensitivityDisplayValue!, compositionValue, compositionRow.NrOfDecimals));
                // Overwritten each step, so the last step's description stays, null if that step
                // lacks the material.
                compositionRow.IngredientOverlayDescription = compositionValue?.IngredientOverlayDescription;
            }
        }

        return compositionRows;
    }

    /// <summary>
    /// Calculates the analysis rows that need to be displayed on the screen that executes this function.
    /// </summary>
    private async Task<FormulaParametricsOptimizationAnalysisRowCollection> CalculateAnalysisRows(List<double> stepValues, List<IHasAnalysis> stepAnalysis,
        List<NutrientConstraintCollection> stepNutrientConstraints, bool formulaHasAbsoluteComposition, bool formulaHasInvalidReferenceNutrientAndValue, IBestmixSharedBusinessServices businessServices)
    {
        // Rows are created once from the first step's analysis, keyed by the constraint's
        // DomainKey, and every step then appends one value per row.
        FormulaParametricsOptimizationAnalysisRowCollection result = new FormulaParametricsOptimizationAnalysisRowCollection();
        if (stepValues.IsNullOrEmpty() || stepAnalysis.IsNullOrEmpty())
        {
            return result;
        }

        // A missing unit system falls back to 0.
        int unitSystemId = businessServices.WorkingDataSet.UnitSystemId.GetValueOrDefault();
        // Absolute compositions show all non-concentrate constraint types, others only the
        // non-absolute ones; OnRef is removed when the reference nutrient is invalid.
        List<BestmixFormulaNutrientValueType> nutrientConstraintTypes = formulaHasAbsoluteComposition ? FormulaNutrientConstraintHelper.GetAllNonConcentrate(Entity.LiquidRecipe) :
            FormulaNutrientConstraintHelper.GetNonAbsolute(Entity.LiquidRecipe);
        if (formulaHasInvalidReferenceNutrientAndValue)
        {
            nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
        }

        double stepValue = stepValues.First();
        IHasAnalysis hasAnalysis = stepAnalysis.First();
        NutrientConstraintCollection nutrientConstraints = stepNutrientConstraints.First();
        (await AnalysisCalculatorFactory.BuildAnalysisCalculator(hasAnalysis, businessServices)).CalculateAnalysisDisplayValues();

        // Ensures the nutrient list is cached before Get reads it.
        await businessServices.ListObjectCache.CacheListObjects<ListNutrient>();
        List<ListNutrient> nutrients = businessServices.ListObjectCache.Get<ListNutrient>().ToList();
        List<(AnalysisValue, NutrientConstraint)> analysisWithConstraints = CalculateAnalysisWithConstraints(nutrients, hasAnalysis, nutrientConstraintTypes,
            nutrientConstraints, unitSystemId);
        Dictionary<string, FormulaParametricsOptimizationAnalysisRow> rowsDictionary = new Dictionary<string, FormulaParametricsOptimizationAnalysisRow>();
        foreach ((AnalysisValue analysisValue, NutrientConstraint nutrientConstraint) in analysisWithConstraints)
        {
            // Unit and decimals follow the constraint type: absolute units for Absolute, volume
            // base for OnVolume, weight base for every other type.
            FormulaParametricsOptimizationAnalysisRow row = new FormulaParametricsOptimizationAnalysisRow(nutrientConstraint.NutrientId,
                nutrientConstraint.ConstraintTypeName)
            {
                UnitId = nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ? analysisValue.NutrientDisplayFormatter!.AbsoluteUnitId :
                    nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name ? analysisValue.NutrientDisplayFormatter!.VolumeBaseUnitId :
                    analysisValue.NutrientDisplayFormatter!.WeightBaseUnitId,
                NrOfDecimals = nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ? analysisValue.NutrientDisplayFormatter.AbsoluteNumberOfDecimals :
                    nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name ? analysisValue.NutrientDisplayFormatter.VolumeBaseNumberOfDecimals :
                    analysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals
            };

            result.Add(row);
            // Dictionary.Add throws if two pairs share a DomainKey.
            rowsDictionary.Add(nutrientConstraint.DomainKey, row);
        }

        AddAnalysisForStep(stepValue, analysisWithConstraints, rowsDictionary);

        for (int i = 1; i < stepAnalysis.Count; i++) // Skip the first one, because it has been processed already.
        {
            // Each later step reuses the rows from the first step, so a pair whose DomainKey was
            // not seen there would fail the lookup in AddAnalysisForStep.
            stepValue = stepValues[i];
            hasAnalysis = stepAnalysis[i];
            nutrientConstraints = stepNutrientConstraints[i];

            (await AnalysisCalculatorFactory.BuildAnalysisCalculator(hasAnalysis, businessServices)).CalculateAnalysisDisplayValues();
            analysisWithConstraints = CalculateAnalysisWithConstraints(nutrients, hasAnalysis, nutrientConstraintTypes,
                nutrientConstraints, unitSystemId);
            AddAnalysisForStep(stepValue, analysisWithConstraints, rowsDictionary);
        }

        return result;
    }

    /// <summary>
    /// Left-joins every nutrient to its analysis value, crosses it with each constraint type, and
    /// left-joins the matching constraint on nutrient id and type name; missing values and
    /// constraints get placeholders, so 3 nutrients and 2 types give 6 pairs when each has at most
    /// one match.
    /// </summary>
    private static List<(AnalysisValue, NutrientConstraint)> CalculateAnalysisWithConstraints(IEnumerable<ListNutrient> nutrients,
        IHasAnalysis hasAnalysis, IEnumerable<BestmixFormulaNutrientValueType> nutrientConstraintTypes, NutrientConstraintCollection nutrientConstraints, int unitSystemId)
    {
        return (from nutrient in nutrients
                join analysisValue in hasAnalysis.Analysis on nutrient.Id equals analysisValue.NutrientId into leftJoined1
                from analysisValue in leftJoined1.DefaultIfEmpty()
                from nutrientConstraintType in nutrientConstraintTypes
                join nutrientConstraint in nutrientConstraints on new { nutrient.Id, nutrientConstraintType.Name } equals new { Id = nutrientConstraint.NutrientId, Name = nutrientConstraint.ConstraintTypeName } into leftJoined2
                from nutrientConstraint in leftJoined2.DefaultIfEmpty()
                select (analysisValue: analysisValue ?? new AnalysisValue
                {
                    NutrientId = nutrient.Id,
                    UnitSystemId = unitSystemId,
                    Calculated = AnalysisValue.eCalculated.No,
                    DisplayValueAbsolute = new AnalysisDisplayValue(),
                    DisplayValueOnDryMatter = new AnalysisDisplayValue(),
                    DisplayValueOnProduct = new AnalysisDisplayValue(),
                    DisplayValueOnReferenceNutrient = new AnalysisDisplayValue(),
                    DisplayValueOnVolume = new AnalysisDisplayValue(),
                    DisplayValueInConcentrate = new AnalysisDisplayValue()
                },
                nutrientConstraint: nutrientConstraint ?? new NutrientConstraint
                {
                    NutrientId = nutrient.Id,
                    ConstraintTypeName = nutrientConstraintType.Name,
                    Use = true
                })).ToList();
    }

    /// <summary>
    /// Appends one value per row for this step, reading the supply value first and falling back to
    /// the display value of the row's type; a type not listed leaves the value null.
    /// </summary>
    private static void AddAnalysisForStep(double stepValue, List<(AnalysisValue, NutrientConstraint)> analysisWithConstraints, Dictionary<string, FormulaParametricsOptimizationAnalysisRow> rowsDictionary)
    {
        foreach ((AnalysisValue analysisValue, NutrientConstraint nutrientConstraint) in analysisWithConstraints)
        {
            double? value = null;
            FormulaParametricsOptimizationAnalysisRow row = rowsDictionary.GetValueForKey(nutrientConstraint.DomainKey);
            // Once any step has a constraint the row keeps HasConstraints true; it is never reset.
            if (nutrientConstraint.HasConstraintWithoutApplyUse)
            {
                row.HasConstraints = true;
            }

            if (row.NutrientTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
            {
                value = analysisValue.DisplaySupplyValueAbsoluteValue ?? analysisValue.DisplayValueAbsolute.Value;
            }
            else if (row.NutrientTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
            {
                value = analysisValue.DisplaySupplyValueOnProductValue ?? analysisValue.DisplayValueOnProduct.Value;
            }
            else if (row.NutrientTypeName == BestmixFormulaNutrientValueType.OnDM.Name)
            {
                value = analysisValue.DisplaySupplyValueOnDryMatterValue ?? analysisValue.DisplayValueOnDryMatter.Value;
            }
            else if (row.NutrientTypeName == BestmixFormulaNutrientValueType.OnRef.Name)
            {
                value = analysisValue.DisplaySupplyValueOnReferenceNutrientValue ?? analysisValue.DisplayValueOnReferenceNutrient.Value;
            }
            else if (row.NutrientTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)
            {
                value = analysisValue.DisplaySupplyValueOnVolumeValue ?? analysisValue.DisplayValueOnVolume.Value;
            }

            // The row's previous value, null on the first step, is passed along with the new one.
            double? oldValue = row.AnalysisValues.LastOrDefault()?.Value;
            row.AnalysisValues.Add(new FormulaParametricsOptimizationAnalysisValue(stepValue, value, oldValue, row.NrOfDecimals, analysisValue.SupplyFromEquation ?? false));
        }
    }

    /// <summary>
    /// Composition and analysis targets map to the same field names; any other target throws, and
    /// ExecuteParametricsForIteration turns that into a failed response.
    /// </summary>
    private static string GetConstraintFieldName(string parametricsTargetName)
    {
        string fieldName = parametricsTargetName switch
        {
            nameof(BestmixFormulaParametricsTarget.CompositionMinimum) => "VisualMinimum",
            nameof(BestmixFormulaParametricsTarget.CompositionMaximum) => "VisualMaximum",
            nameof(BestmixFormulaParametricsTarget.CompositionLowerLimit) => "VisualLowerLimit",
            nameof(BestmixFormulaParametricsTarget.CompositionUpperLimit) => "VisualUpperLimit",
            nameof(BestmixFormulaParametricsTarget.AnalysisMinimum) => "VisualMinimum",
            nameof(BestmixFormulaParametricsTarget.AnalysisMaximum) => "VisualMaximum",
            nameof(BestmixFormulaParametricsTarget.AnalysisLowerLimit) => "VisualLowerLimit",
            nameof(BestmixFormulaParametricsTarget.AnalysisUpperLimit) => "VisualUpperLimit",
            _ => throw new NorrorelException(NorrorelExceptionCode.Enums, $"parametrics target name '{parametricsTargetName}' is not implemented."),
        };

        return fieldName;
    }
}
