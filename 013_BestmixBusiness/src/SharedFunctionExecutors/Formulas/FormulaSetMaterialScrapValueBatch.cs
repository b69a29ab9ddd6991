/*
 * Applies a batch of visual scrap values to the material scrap value entries of a recipe's
 * formulas and then recalculates prices. Related formulas are looked up once for each distinct
 * parent formula and once for each distinct non-ingredient material, and both results are cached
 * in dictionaries that the item loop reuses. Every formula the loop touches is collected, marked
 * as changed, and then priced in a single pass.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaSetMaterialScrapValue", false)]
    public class FormulaSetMaterialScrapValueBatch : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The call fails before any parsing when the entity is not a RecipeBase.
            Ensure.That(Entity is RecipeBase, "The shared function \"FormulaSetMaterialScrapValue\" should never be used in Ration.");

            FormulaSetMaterialScrapValueArg? argObject = args.Json.FromJson<FormulaSetMaterialScrapValueArg>();
            // This rejects a null argument, null items or an empty list, so the null-forgiving
            // access on Items below holds.
            Ensure.That(argObject?.Items?.Any() == true, "The shared function \"FormulaSetMaterialScrapValue\" requires items.");

            RelatedFormulasHelper relatedFormulasHelper = CreateRelatedFormulasHelper.Create(BusinessServices);
            // The distinct keys prevent duplicate-key errors in ToDictionary. Every item's parent
            // becomes a key, so the indexer in the loop cannot miss.
            var relatedFormulasDictionary = argObject!.Items
                .Select(x => x.ParentFormulaTypedId)
                .Distinct()
                .ToDictionary(id => id, id => relatedFormulasHelper.DetermineRelatedFormulas(Entity, id, false, true, true));
            // Ingredient materials get no entry here, so TryGetValue leaves their related list
            // null and the item's own material id is kept.
            var materialRelatedFormulasDictionary = argObject.Items
                .Where(x => !x.MaterialTypedId.IsIngredient())
                .Select(x => x.MaterialTypedId)
                .Distinct()
                .ToDictionary(id => id, id => relatedFormulasHelper.DetermineRelatedFormulas(Entity, id, false, true, true));

            HashSet<NorrorelTypedId> changedFormulaIds = [];
            foreach (FormulaSetMaterialScrapValueItemArg item in argObject.Items)
            {
                var relatedFormulas = relatedFormulasDictionary[item.ParentFormulaTypedId];
                materialRelatedFormulasDictionary.TryGetValue(item.MaterialTypedId, out var materialRelatedFormulas);
                foreach (var relatedFormula in relatedFormulas)
                {
                    var relatedFormulaId = relatedFormula.Item1;
                    Formula formula = Entity.GetSelfOrSubFormula(relatedFormulaId);

                    NorrorelTypedId materialTypedId = item.MaterialTypedId;
                    // Here the target is the first scrap value entry of this formula whose
                    // material id matches one of the material's related formula ids. If nothing
                    // matches, the item's material id is used.
                    if (materialRelatedFormulas != null)
                        materialTypedId = formula.MaterialScrapValues
                            .Join(materialRelatedFormulas, x => x.MaterialTypedId, y => y.Item1, (_, y) => y.Item1)
                            .FirstOrDefault() ?? item.MaterialTypedId;

                    // A formula without a matching entry is skipped but still marked as changed.
                    // When two items hit the same entry, the later item's value wins.
                    var msv = formula.MaterialScrapValues.Find(materialTypedId);
                    if (msv != null)
                    {
                        msv.VisualScrapValue = item.VisualScrapValue;
                    }

                    changedFormulaIds.Add(relatedFormulaId);
                }
            }

            // The set holds each id once, so each formula is flagged a single time, after all
            // values are written and before prices are recalculated.
            foreach(var changedFormulaId in changedFormulaIds)
            {
                Entity.SetChangedSubFormula(changedFormulaId);
            }

            await new FormulaCalculatePricesHelper(BusinessServices).CalculatePrices(Entity, true, false, true, true, true);

            return FunctionResponse.Ok();
        }
    }
}
