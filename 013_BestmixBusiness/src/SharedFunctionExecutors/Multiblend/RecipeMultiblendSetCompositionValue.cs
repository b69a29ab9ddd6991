/*
 * Applies a value the user entered for a composition property between two formulas, the first and
 * second formula ids, in the multiblend's current dimension. The shared state is synchronized
 * first, and both formulas are then looked up. Dry-matter and reference main inputs are turned
 * into a main absolute or percentage amount by subtracting the other component. Absolute and
 * rounded-weight inputs are converted to base units. The value is then routed to the matching
 * setter of the composition amounts helper. After that, composition-change processing runs and the
 * first formula's sensitivity is cleared.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunctionAttribute("RecipeMultiblendSetCompositionValue")]
    public sealed class RecipeMultiblendSetCompositionValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        private static readonly HashSet<string> CompositionValueSettableProperties = new HashSet<string>()
        {
            "VisualAmountAbsoluteMain",
            "VisualAmountAbsolute",
            "VisualAmountPercentage",
            "VisualRoundedWeight",
            "VisualAmountPercentageMain",
        };

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var arg = args.Json.FromJson<RecipeMultiBlendSetCompositionValueArg>();
            var bestmixBusinessServices = this.BusinessServices;
            var formulaId1 = arg.FirstFormulaId;
            var formulaId2 = arg.SecondFormulaId;
            var propertyName = arg.PropertyName;
            double? value = arg.Value;
            var keepNutrientValues = arg.KeepNutrientValues;

            var entity = this.Entity;

            // `as` gives null when the pass-through object is missing or of another type.
            var sharedState = args.PassThroughObject as RecipeMultiblendSharedState;

            var formulaDataHelper = new FormulaDataHelper(bestmixBusinessServices);
            var visualValuesHelper = new FormulaDataVisualValuesHelper(bestmixBusinessServices);
            var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(bestmixBusinessServices);

            var calculateCompositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(bestmixBusinessServices, visualValuesHelper);

            // Synchronization comes before any dimension or formula lookup, so the data read below
            // reflects the entity's current state.
            await sharedState.SyncDataForOptimization();
            var dimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            var formula = await sharedState.Dimensions.GetFormulaByTypedId(this.Entity, dimensionId, formulaId1);
            var formula2 = await sharedState.Dimensions.GetFormulaByTypedId(this.Entity, dimensionId, formulaId2);
            // Starts as the raw input; only the DM/Ref conversion and the absolute or
            // rounded-weight branches change it.
            double? visualAmountValueToSet = value;
            if (propertyName == "VisualAmountAbsoluteDMMain" || propertyName == "VisualAmountAbsoluteRefMain")
            {
                var (dryMatter, reference) = await formulaDataHelper.GetDryMatterAndReference(formula, formulaId1, formulaId2, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas);
                // Editing the DM main value subtracts the reference part, and editing the Ref main
                // value subtracts the dry-matter part.
                var delta = propertyName == "VisualAmountAbsoluteDMMain" ? reference : dryMatter;
                // For non-percentual formulas the factor is 1, so only the other component is
                // subtracted.
                var factor = formula.IsPercentual ? visualValuesHelper.ApplyFactor100(formula, 1, true) : 1;
                // For example, value 50, delta 10 and factor 1 give 40. A factor of 0 gives 0
                // instead of dividing, and a null value with a nonzero factor stays null through
                // lifted arithmetic.
                visualAmountValueToSet = factor != 0 ? (value - delta) / factor : 0;
                propertyName = formula.IsPercentual ? "VisualAmountPercentageMain" : "VisualAmountAbsoluteMain";
            }
            // Folding this name into VisualAmountPercentage routes percentage-main edits,
            // including converted DM/Ref ones, to SetVisualAmountPercentage.
            if (propertyName == "VisualAmountPercentageMain") propertyName = "VisualAmountPercentage";
            switch (propertyName)
            {
                case "VisualAmountAbsoluteMain":
                    await calculateCompositionAmountsHelper.SetVisualAmountAbsoluteMain(formula, formulaId2, keepNutrientValues, propertyName, visualAmountValueToSet, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas);
                    break;
                case "VisualAmountAbsolute":
                case "VisualAmountPercentage":
                case "VisualRoundedWeight":
                    double? valueInTonBase;
                    if (propertyName == "VisualAmountAbsolute") //valueInVisualBase
                    {
                        // The value is converted to base units and then divided by the evaporation
                        // factor; for example, a converted 200 with factor 0.8 becomes 250.
                        visualAmountValueToSet = unitConverter.ConvertValueFromUnitSystemToBase(visualAmountValueToSet) / formula.EvaporationFactor;
                    }
                    else if (propertyName == "VisualRoundedWeight")
                    {
                        // Divides the base-unit weight by the first formula's batch weight, for
                        // example 50 / 1000 = 0.05. That fraction is then scaled by the second
                        // formula's composition display factor.
                        valueInTonBase = unitConverter.ConvertValueFromUnitSystemToBase(visualAmountValueToSet) / formula.BatchWeight;
                        visualAmountValueToSet = valueInTonBase * FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(formula2);
                    }
                    // One setter serves the absolute, percentage and rounded-weight cases, with
                    // the value already converted above for absolute and rounded weight.
                    await calculateCompositionAmountsHelper.SetVisualAmountPercentage(entity, formula, formulaId2, keepNutrientValues, propertyName, visualAmountValueToSet, false, sharedState.ExternalConstraintsById, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas);
                    break;
                case "VisualAmountPercentageMain":
                    await calculateCompositionAmountsHelper.SetVisualAmountPercentageMain(entity, formula, formulaId2, keepNutrientValues, propertyName, visualAmountValueToSet, false, sharedState.ExternalConstraintsById, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas);
                    break;
                default:
                    // An unrecognized property name sets nothing, but composition-change
                    // processing and the sensitivity clearing below still run.
                    break;
            }
            // Runs after any setter, using the shared state's external constraints and nutrient
            // lookup to bring dependent data up to date with the changed composition.
            await formulaDataHelper.AfterChangedComposition(entity, formula, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas, sharedState.ExternalConstraintsById,  sharedState.INutrientsById);
            formulaDataHelper.ClearSensitivity(formula);
            // Returns Ok with no payload; the changes stay in the shared state and the formulas.
            return FunctionResponse.Ok();
        }
    }
}
