/*
 * Answers with the production rules selected for one production line, ordered by selection
 * Sequence, together with the line's AllowConstraintRelaxation flag; with no line id it answers
 * with an empty RulesAndSettingsForProductionLine.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
    [ExecutesSharedFunction("Procision_GetRulesAndSettingsForProductionLine")]
    public class Procision_GetRulesAndSettingsForProductionLine : BestmixSharedFunctionExecutor<ProductionOrder>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var productionLineId = args.Int;

            var result = new RulesAndSettingsForProductionLine();

            if (productionLineId.HasValue)
            {
                var productionLine = await this.BusinessServices.DomainObjectCache.Cache<ProductionLine>(productionLineId.Value);

                List<int> orderedProductionRuleIds = productionLine.ProductionRuleSelections.OrderBy(x => x.Sequence).Select(x => x.EntityId).ToList();
                List<ProductionRule> productionRules = await this.BusinessServices.DomainObjectCache.Cache<ProductionRule>(orderedProductionRuleIds);
                Dictionary<int, ProductionRule> productionRulesById = productionRules.ToDictionary(x => x.Id);
                var sortedProductionRules = new List<ProductionRule>();
                // The order of the cached list is not relied on, so the ids are sorted by Sequence
                // first and the list is rebuilt from the dictionary in that order; for selections
                // (Sequence 2, rule 7) and (Sequence 1, rule 3) the result is [3, 7].
                orderedProductionRuleIds.ForEach(id => sortedProductionRules.Add(productionRulesById.GetValueForKey(id)));

                result = new RulesAndSettingsForProductionLine(sortedProductionRules, productionLine.AllowConstraintRelaxation);
            }

            return FunctionResponse.Ok(result);
        }
    }
}
