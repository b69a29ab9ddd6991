/*
 * Base for filters that reference one parameter. Its single entity id is ParameterId and its
 * domain type is always Parameter.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public abstract class ParameterFilterClause : IEntityReferenceFilterClause
    {
        public abstract int? ParameterId { get; set; }

        public IEnumerable<int> GetEntityIds()
        {
            // This runs lazily, so a null ParameterId throws InvalidOperationException only when
            // the sequence is enumerated.
            yield return ParameterId.Value;
        }

        public string GetDomainTypeName()
        {
            return BestmixDomainType.Parameter.Name;
        }
    }
}
