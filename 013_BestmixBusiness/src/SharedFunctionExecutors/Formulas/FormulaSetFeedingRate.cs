/*
 * Sets a recipe's feeding rate type and value from a value entered in display units. The value is
 * converted to base units with the composition unit converter before it is stored. The derived
 * feeding rate figures are then refreshed, along with the formula analysis when needed.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Extensions;
    using Bestmix.Business.Calculation;
    using Bestmix.Business.Helpers;
    using Bestmix.Business.Helpers.Formulas;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.FunctionArguments.EntityLocks;

    [ExecutesSharedFunction("FormulaSetFeedingRate", false)]
    public class FormulaSetFeedingRate : BestmixSharedFunctionExecutor<Recipe>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument arg)
        {
            FormulaSetFeedingRateArgs args = arg.Json.FromJson<FormulaSetFeedingRateArgs>();

            string type = args.BestmixFormulaFeedingRateTypeName;
            double? visualValue = args.VisualValue;

            var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(this.BusinessServices);
            double? value = RecipeFeedingRateHelper.ConvertToBaseValue(visualValue, this.Entity, unitConverter);

            this.Entity.FeedingRateTypeName = type;

            // The old value is kept so that clearing a feeding rate still triggers the analysis
            // refresh below.
            var previousValue = this.Entity.FeedingRateValue;
            this.Entity.FeedingRateValue = value;

            
            RecipeFeedingRateHelper.CalculateFeedingRateValues(this.Entity, unitConverter, true);
            RecipeFeedingRateHelper.CalculateFeedingRateVisualPreviousSolutionValues(this.Entity);

            // Analysis is recalculated only for recipes without absolute composition that have a
            // formula cache. Otherwise only the feeding rate values are updated.
            if (this.Entity.HasFeedingRate || previousValue != null)
            {
                if( !this.Entity.HasAbsoluteComposition)
                {
                    if(this.Entity.FormulaRelatedData?.FormulaCache != null)
                    {
                        var formulaHelper = new FormulaHelper(this.BusinessServices);
                        await formulaHelper.CalculateAnalysis(Entity, Entity.FormulaRelatedData.FormulaCache!, FormulaHelper.CalculateAnalysisMode.Needed);
                    }
                }
            }

            return FunctionResponse.Ok();
        }
    }  
}
