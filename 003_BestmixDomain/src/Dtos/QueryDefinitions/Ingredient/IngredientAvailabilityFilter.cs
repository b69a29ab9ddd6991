/*
 * Describes an ingredient availability condition that selects sites, built on the multi-select
 * filter base. The constructor defaults the query type name to the entity-id selection.
 * GetEntityIds reports the site ids held in Value, together with the site domain type name.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient
{
	public class IngredientAvailabilityFilter : MultiSelectEntityReferenceFilterClause
	{
		public IngredientAvailabilityFilter() => IngredientAvailabilityQueryTypeName =
			EntitiesSelectedQueryType.EntityIds.Name;

		[DatabaseField]
		[JsonProperty]
		public string PropertyName { get; set; }

		[DatabaseField]
		[JsonProperty]
		public string OperatorName { get; set; }

		[DatabaseField]
		[JsonProperty]
		public string IngredientAvailabilityQueryTypeName { get; set; }

		[DatabaseField]
		[JsonProperty]
		public IngredientAvailabilityFilterValue Value { get; set; }

		/// <summary>
		/// Returns Value.SiteIds whatever IngredientAvailabilityQueryTypeName holds, so Value must
		/// be non-null.
		/// </summary>
		public override IEnumerable<int> GetEntityIds() => Value.SiteIds;
		public override string GetDomainTypeName() => BestmixDomainType.Site.Name;
	}
}
