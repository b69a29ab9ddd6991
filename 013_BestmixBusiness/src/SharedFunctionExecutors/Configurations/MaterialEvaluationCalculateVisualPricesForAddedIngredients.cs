/*
 * Works out visual ingredient prices for a list of materials against a formula. It temporarily
 * adds an "Ingredient" material constraint for each requested material and refreshes the formula's
 * price data through the prices helper. It then looks up each material's price entry by a key
 * built from pricelist, site, customer and material. Finally it removes the temporary constraints
 * and returns a dictionary that maps each material id to its product, mass and percent-DM visual
 * prices.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.MaterialEvaluation;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction("MaterialEvaluationCalculateVisualPricesForAddedIngredients")]

public class MaterialEvaluationCalculateVisualPricesForAddedIngredients : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var argObj = args.Json.FromJson<FormulaCalculateIngredientVisualPricesArg>();

        var ingredientIds = argObj.IngredientIdsToAdd;
        var ingredientPricelistId = argObj.IngredientPricelistId;
        var formulaSiteId = argObj.SiteId;
        var formulaCustomerId = argObj.CustomerId;

        // Holds exactly the constraints added here, so the RemoveRange below takes out only these
        // and leaves constraints the formula already had.
        List<MaterialConstraint> materialConstraintsToPerformActions = [];

        var materialEvaluationVisualPricesDictionary =
            new Dictionary<int, MaterialEvaluationVisualPriceData>();

        FormulaCalculatePricesHelper recipeCalculatePricesHelper =
            new(BusinessServices);

        ApplicationSettings applicationSettings = new(Context);

        var unitConverterPrice =
            await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);

        foreach (var materialId in ingredientIds)
        {
            materialConstraintsToPerformActions.Add(new MaterialConstraint("Ingredient", materialId, false));
        }
        Entity.MaterialConstraints.AddRange(materialConstraintsToPerformActions);

        // Runs after the temporary constraints are attached to the entity, so the price data it
        // refreshes can cover the added materials that the loop below looks up.
        await recipeCalculatePricesHelper.UpdatePriceData(Entity, true);

        foreach (var materialId in ingredientIds)
        {
            // The PriceData is built here to get its DomainKey from pricelist, site, customer and
            // material; .Value throws if the pricelist id is null.
            var priceData = new PriceData(ingredientPricelistId!.Value, formulaSiteId, formulaCustomerId, materialId);

            // The product price falls back to a configured default only when the entry has no
            // VisualPriceOnProduct and the no-ingredient price action is Price; that default is
            // converted from the base unit into the unit system. With any other action the price
            // stays null.
            var ingredientPrice = Entity.Prices.GetByDomainKey(priceData.DomainKey).VisualPriceOnProduct ??
                                  (applicationSettings.RationNoIngredientPriceActionName ==
                                   BestmixPriceAction.Price.Name
                                      ? unitConverterPrice.ConvertValueFromBaseToUnitSystem(
                                          applicationSettings.RationNoIngredientPricePrice)
                                      : null);

            // If no stored entry matches the key, the freshly built priceData is kept, so the
            // per-mass and per-DM values below come from that unfilled object.
            priceData = (ingredientPricelistId == null ? null : Entity.Prices.GetByDomainKey(priceData.DomainKey)) ?? priceData;

            var pricePerMass = priceData.VisualPriceOnDM;

            var pricePerDM = priceData.VisualPriceOnPercentDM;

            var materialEvaluationVisualPriceData =
                new MaterialEvaluationVisualPriceData(ingredientPrice, pricePerMass, pricePerDM);

            // Dictionary.Add throws on a repeated key, so each id in IngredientIdsToAdd must be
            // unique.
            materialEvaluationVisualPricesDictionary.Add(materialId, materialEvaluationVisualPriceData);
        }

        Entity.MaterialConstraints.RemoveRange(materialConstraintsToPerformActions);

        // The ration wizard executor reads this result back as JSON into a Dictionary<int,
        // MaterialEvaluationVisualPriceData>.
        return FunctionResponse.Ok(materialEvaluationVisualPricesDictionary);
    }
}
