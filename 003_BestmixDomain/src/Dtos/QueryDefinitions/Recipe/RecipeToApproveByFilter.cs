/*
 * Filters recipes by who must approve them, pairing an operator and an approval type name with a
 * list of user ids that are reported as User entities.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

public class RecipeToApproveByFilter : MultiSelectEntityReferenceFilterClause
{
    [DatabaseField] [JsonProperty] public string OperatorName { get; set; }
    [DatabaseField] [JsonProperty] public string UserApprovalTypeName { get; set; }
    [DatabaseField] [JsonProperty] public List<int> UserIds { get; set; }

    public override IEnumerable<int> GetEntityIds()
    {
        // A null UserIds gives an empty list, so callers can enumerate without a null check.
        return UserIds ?? new List<int>();
    }

    public override string GetDomainTypeName()
    {
        return BestmixDomainType.User.Name;
    }
}
