/*
 * Adds every missing nutrient and value-type combination to the entity's nutrient list. Each
 * cached nutrient is paired with each type returned by
 * FormulaNutrientConstraintHelper.GetNonAbsolute(true). Pairs whose DomainKey is already on the
 * entity are skipped. Each new entry is stamped with the working data set's unit system.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.Blobs;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendFillMissingNutrients")]
    public class RecipeMultiblendFillMissingNutrients : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var allNutrients = await BusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.Nutrient>();
            var nutrientValueTypes = FormulaNutrientConstraintHelper.GetNonAbsolute(true);

            // Both key selectors return the constant 1, so the join is a cross product: 3
            // nutrients and 4 value types give 12 candidate pairs.
            var joinedEntitiesAndValues = allNutrients.Join(nutrientValueTypes,
                nutrient => 1,
                formulaNutrientValueType => 1,
                (nutrient, formulaNutrientValueType) => new { nutrient, formulaNutrientValueType });

            var unitSystemId = WorkingDataSet.UnitSystemId!.Value;

            // The set holds only the keys that existed before this call, so it decides which
            // candidates count as already present.
            var nutrients = new HashSet<string>(Entity.Nutrients.Select(x => x.DomainKey));
            Entity.Nutrients.AddRange(joinedEntitiesAndValues
                .Select(x => new FormulaProjectNutrient(
                    x.nutrient.Id, x.formulaNutrientValueType.Name)
                {
                    UnitSystemId = unitSystemId,
                })
                .Where(x => !nutrients.Contains(x.DomainKey)));

            return FunctionResponse.Ok();
        }
    }
}
