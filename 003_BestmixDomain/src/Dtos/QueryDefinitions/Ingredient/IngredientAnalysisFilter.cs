/*
 * Describes an analysis condition on ingredients, optionally scoped by site and customer, whose
 * value holds nutrient conditions. GetEntityIds reports the nutrient ids those conditions
 * reference, paired with the nutrient domain type name.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient
{
	public class IngredientAnalysisFilter : IEntityReferenceFilterClause, IMetaModelObject
	{
		[DatabaseField]
		[JsonProperty]
		public string PropertyName { get; set; }

		[DatabaseField]
		[JsonProperty]
		public int? SiteId { get; set; }

		[DatabaseField]
		[JsonProperty]
		public int? CustomerId { get; set; }

		[DatabaseField]
		[JsonProperty]
		public AnalysisFilterValue Value { get; set; }

		/// <summary>
		/// Returns one id per nutrient condition, in order and with duplicates kept. Value and its
		/// NutrientConditions must be non-null when this is called.
		/// </summary>
		public IEnumerable<int> GetEntityIds() => Value.NutrientConditions.Select(n => n.NutrientId);

		public string GetDomainTypeName() => BestmixDomainType.Nutrient.Name;
	}
}
