/*
 * Builds a production line's ordered production rules and its constraint-relaxation setting from
 * the domain object cache. It does not use the shared state and makes no client-context check.
 * Without a line id in the Int argument, it returns a default RulesAndSettingsForProductionLine.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(ProductionOrderProjectGetRulesAndSettingsForProductionLine))]
public class ProductionOrderProjectGetRulesAndSettingsForProductionLine : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var productionLineId = args.Int;
        // This default instance is what the caller gets when no production line id is passed.
        var rulesAndSettingsForProductionLine = new RulesAndSettingsForProductionLine();

        if (productionLineId is not null)
        {
            var productionLine = await BusinessServices.DomainObjectCache.Cache<ProductionLine>(productionLineId.Value);

            // Rule ids are sorted by selection Sequence; for example, rule 10 at sequence 3 and
            // rule 20 at sequence 1 give [20, 10].
            var orderedProductionRuleIds = productionLine.ProductionRuleSelections
                .OrderBy(x => x.Sequence)
                .Select(x => x.EntityId).ToList();

            var productionRules = await BusinessServices.DomainObjectCache.Cache<ProductionRule>(orderedProductionRuleIds);

            // The cached rules are indexed by id and then re-selected through the ordered id list,
            // so the result follows the sequence order whatever order the cache returns them in.
            var productionRulesById = productionRules.ToDictionary(x => x.Id);
            rulesAndSettingsForProductionLine = new RulesAndSettingsForProductionLine(
                productionRules: orderedProductionRuleIds
                    .Select(id => productionRulesById.GetValueForKey(id)).ToList(),
                allowConstraintRelaxation: productionLine.AllowConstraintRelaxation);
        }

        // The payload is the default instance or the one built from the line, never null.
        return FunctionResponse.Ok(rulesAndSettingsForProductionLine);
    }
}
