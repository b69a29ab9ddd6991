/*
 * Removes the given serving ids from a recipe's servings and, when the selected serving is among
 * them, moves the selection to the first remaining serving or clears it if none remain.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("RemoveServingsFromRecipe")]
    public class RemoveServingsFromRecipe : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Formulas.Recipe>
    {
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var servingIds = args.IntListNonNullable;
            RequireCondition(!servingIds.IsNullOrEmpty(), "No EntityIds(s) given !");
            // Every occurrence of each given id is removed; ids that are not present are ignored.
            Entity.Servings.ServingsValues.EntityIds.RemoveAll(servingIds.Contains);
            if (Entity.Servings.SelectedServingId.HasValue && servingIds.Contains(Entity.Servings.SelectedServingId.Value))
            {
                var servings = Entity.Servings.ServingsValues.EntityIds;
                // For example, servings 4, 8, 9 with 8 selected and ids [8] leave 4 and 9, so 4
                // becomes selected.
                Entity.Servings.SelectedServingId = servings.Count == 0 ? null : servings.First();
            }
            return FunctionResponse.OkTask();
        }
    }
}
