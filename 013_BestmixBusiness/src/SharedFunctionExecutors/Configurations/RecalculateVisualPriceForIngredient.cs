/*
 * Keeps an evaluation ingredient's visual price and its price per percent DM in step after one of
 * them is edited. It finds the ingredient by material id, and the edited price name chooses which
 * value is recomputed from the other through VisualDMMaterial.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Configurations;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction("RecalculateVisualPriceForIngredient")]
public class RecalculateVisualPriceForIngredient : BestmixSharedFunctionExecutor<Configuration>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var argObj = args.Json.FromJson<MaterialEvaluationRecalculateIngredientVisualPricesArg>();
        var materialId = argObj.IngredientId;
        var nameOfPrice = argObj.PriceTypeName;

        var ingredient = Entity.Settings.MaterialEvaluationIngredientCollection.GetByDomainKey(materialId.ToString());

        switch (nameOfPrice)
        {
            case "VisualPriceBeforeStorageLossCorrection":
                // The per-DM value is refreshed only when it already holds a value; if it is null,
                // editing the price leaves it null.
                if (ingredient.VisualPriceOnPercentDMBeforeStorageLossCorrection != null)
                {
                    ingredient.VisualPriceOnPercentDMBeforeStorageLossCorrection = ingredient.VisualPriceBeforeStorageLossCorrection / ingredient.VisualDMMaterial;
                }
                break;
            // Example: a per-DM price of 20 with VisualDMMaterial 1.5 gives a visual price of 30.
            // Names other than these two cases leave the ingredient unchanged.
            case "VisualPriceOnPercentDMBeforeStorageLossCorrection":
                ingredient.VisualPriceBeforeStorageLossCorrection = ingredient.VisualPriceOnPercentDMBeforeStorageLossCorrection * ingredient.VisualDMMaterial;
                break;
        }

        return FunctionResponse.OkTask();
    }
}
