/*
 * Describes one allergen-value condition on ingredients, stored as database fields and serialized
 * to JSON under short keys. It points to at most one allergen entity, which GetEntityIds reports
 * along with the allergen domain type name. IsComplete tells whether enough fields are filled for
 * the condition to be used.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient
{
	public class IngredientAllergenValueFilter : IEntityReferenceFilterClause, IMetaModelObject
	{
		[DatabaseField]
		[JsonProperty(PropertyName = "AID")]
		public int? AllergenId { get; set; }

		[DatabaseField]
		[JsonProperty(PropertyName = "PN")]
		public string PropertyName { get; set; }

		[DatabaseField]
		[JsonProperty(PropertyName = "ON")]
		public string OperatorName { get; set; }

		[DatabaseField]
		[JsonProperty(PropertyName = "NV")]
		public double? NumericValue { get; set; }

		[DatabaseField]
		[JsonProperty(PropertyName = "EV")]
		public string EnumValue { get; set; }

		public IEnumerable<int> GetEntityIds()
		{
			// Yields nothing when no allergen is chosen, so callers get zero or one id.
			if (AllergenId != null) yield return AllergenId.Value;
		}

		public string GetDomainTypeName() => BestmixDomainType.Allergen.Name;

		/// <summary>
		/// True only with an allergen, non-blank property and operator names, and either a numeric
		/// value or a non-blank enum value. For example, NumericValue null with EnumValue "  "
		/// gives false. JsonIgnore keeps it out of the serialized form.
		/// </summary>
		[JsonIgnore]
		public bool IsComplete => AllergenId != null && PropertyName.IsNotNullOrWhiteSpace()
			&& OperatorName.IsNotNullOrWhiteSpace() && (NumericValue != null || EnumValue.IsNotNullOrWhiteSpace());
	}
}
