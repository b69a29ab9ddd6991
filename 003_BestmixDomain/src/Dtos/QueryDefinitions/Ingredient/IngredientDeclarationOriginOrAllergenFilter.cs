/*
 * Describes a declaration condition on ingredients that selects either origins or allergens,
 * depending on DeclarationOptionName. The constructor defaults the query type to the entity-id
 * selection, and only in that mode does GetEntityIds return the chosen option ids.
 * GetDomainTypeName maps the option name to the origin or allergen domain type.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient
{
	public class IngredientDeclarationOriginOrAllergenFilter : MultiSelectEntityReferenceFilterClause
	{
		public IngredientDeclarationOriginOrAllergenFilter() => IngredientQueryTypeName =
			EntitiesSelectedQueryType.EntityIds.Name;

		[DatabaseField]
		[JsonProperty]
		public int? DeclarationSetId { get; set; }

		[DatabaseField]
		[JsonProperty]
		public int? DeclarationMethodId { get; set; }

		[DatabaseField]
		[JsonProperty]
		public string DeclarationOptionName { get; set; }

		[DatabaseField]
		[JsonProperty]
		public List<int> DeclarationOptionIds { get; set; }

		[DatabaseField]
		[JsonProperty]
		public string IngredientQueryTypeName { get; set; }

		public override string GetDomainTypeName()
		{
			if (DeclarationOptionName == IngredientDeclarationOption.DeclarationOrigins.Name)
				return BestmixDomainType.Origin.Name;
			if (DeclarationOptionName == IngredientDeclarationOption.DeclarationAllergens.Name)
				return BestmixDomainType.Allergen.Name;
			// Any other option name, null included, has no domain type and throws here.
			throw new ArgumentException();
		}

		/// <summary>
		/// Matches the query type name against the literal "EntityIds" produced by nameof. Any
		/// other value, null included, yields a new empty list; otherwise DeclarationOptionIds is
		/// returned as is.
		/// </summary>
		public override IEnumerable<int> GetEntityIds() => IngredientQueryTypeName != nameof(EntitiesSelectedQueryType.EntityIds) ? new List<int>() : DeclarationOptionIds;
	}
}
