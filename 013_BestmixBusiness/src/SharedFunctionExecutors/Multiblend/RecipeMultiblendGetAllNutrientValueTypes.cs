/*
 * Returns the names of the nutrient value types allowed for one formula in the current dimension
 * of the client-side shared state. The starting set depends on whether the formula is percentual.
 * Types that need data the formula lacks are then removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendGetAllNutrientValueTypes")]
    public class RecipeMultiblendGetAllNutrientValueTypes : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetAllNutrientValueTypes requires RecipeMultiblendSharedState");

            var typedArg = args.Json.FromJson<RecipeMultiblendGetAllNutrientValueTypesArg>();
            Ensure.That(typedArg.FormulaTypedId != null, "SharedFunction RecipeMultiblendGetAllNutrientValueTypes FormulaTypedId");

            // Stays empty when the requested formula is not in the current dimension, so the
            // caller gets an empty list rather than an error.
            var allNutrientValueTypeNames = new List<string>();
            var oldFormulaTypeId = typedArg.FormulaTypedId!;
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
            var formulaDimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(formulaDimensionId);
            if (dimensionData.Formulas.TryGetValue(oldFormulaTypeId, out var formulaData))
            {
                // Percentual formulas get the non-absolute types and all others get the
                // non-concentrate types. In both cases the formula's LiquidRecipe flag is passed
                // to the helper.
                allNutrientValueTypeNames = formulaData.IsPercentual ? FormulaNutrientConstraintHelper.GetNonAbsolute(formulaData.LiquidRecipe).Select(x => x.Name).ToList() :
                    FormulaNutrientConstraintHelper.GetAllNonConcentrate(formulaData.LiquidRecipe).Select(x => x.Name).ToList();

                // OnRef is dropped when the formula's reference nutrient and value are invalid.
                // List.Remove does nothing if the name is absent.
                if (formulaData.HasInvalidReferenceNutrientAndValue)
                    allNutrientValueTypeNames.Remove(BestmixFormulaNutrientValueType.OnRef.Name);
                // OnVolume needs a density. For example, a formula with no Density value never
                // offers OnVolume.
                if (!formulaData.Density.HasValue)
                    allNutrientValueTypeNames.Remove(BestmixFormulaNutrientValueType.OnVolume.Name);
            }
            return FunctionResponse.Ok(allNutrientValueTypeNames);
        }
    }
}
