/*
 * Extends the formula copy argument with recipe switches, a recipe dimension that also serves as
 * the inherited FormulaDimension, and lookups keyed by recipe id or by string. CloneForEntity
 * builds on the base clone and gives each copy its own list of ingredient-setting keys, so changes
 * made for one entity do not show up in another.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Copy
{
	public class CopyRecipeArgument : CopyFormulaArgument
	{
		public bool ClearProductionParameters { get; set; }

		public bool ClearRecipeDeclarationSettings { get; set; }

		public bool ClearPartialListOfIngredientSettings { get; set; }

		public bool CopyProductMasterPriceValues { get; set; }

		public bool CopyForecastListValues { get; set; }

		public bool CopyProductMasters { get; set; }

		public bool CopyDeclarationSettings { get; set; }

		public bool CopyListOfIngredientSettings { get; set; }

		public bool CopyPackagingSets { get; set; }

		public bool IsCopyToSites { get; set; }

		public bool IsCopyToNewVersion { get; set; }
		public RecipeDimension RecipeDimension { get; set; }
		/// <summary>
		/// Ignored in JSON so the same dimension is not written twice; RecipeDimension carries it.
		/// </summary>
		[JsonIgnore]
		public override FormulaDimension FormulaDimension => RecipeDimension;
		public bool AlreadyCopiedDimensions { get; set; }
		public bool IsCopyCustomerSpecificClusterToNewGeneral { get; set; }
		public bool IsCopyToSitesToNewVersion { get; set; }
		public bool PreventCopyPackagingSetsWhenCopyingVersions { get; set; }

		public override CopyFormulaArgument CloneForEntity()
		{
			// The cast works only if the base clone keeps the runtime type. A null key list on the
			// source becomes an empty list on the clone.
			var clone = (CopyRecipeArgument) base.CloneForEntity();
			clone.ListIngredientsSettingKeysToCopy = new List<string>(ListIngredientsSettingKeysToCopy ?? new List<string>());
			return clone;
		}

		/// <summary>
		/// Unlike the fields below, these lookups start empty, so callers can add to them without a
		/// null check.
		/// </summary>
		public Dictionary<string, List<ProductMaster>> CopyToNewProductMastersByRecipeId { get; set; } =
			new Dictionary<string, List<ProductMaster>>();

		public Dictionary<int, List<ProductMaster>> CopyToExistingProductMastersByRecipeId { get; set; } =
			new Dictionary<int, List<ProductMaster>>();

		public Dictionary<string, List<ProductMaster>> NotLinkedProductMasters { get; set; } = new Dictionary<string, List<ProductMaster>>();

		public List<string> ListIngredientsSettingKeysToCopy { get; set; } = new List<string>();

		/// <summary>
		/// These fields have no initializer and stay null until a caller assigns them.
		/// </summary>
		public Dictionary<int, List<ForecastList>> RecipeIdsToForecastListsDict;
		public Dictionary<int, List<RecipeDimension>> RecipeIdsToRecipeDimensionsDict;
		public Dictionary<int, List<RecipeProductionProperty>> RecipeIdsToProductionPropertiesDict;
		public Dictionary<int, List<Customer>> RecipeIdsToCustomersDict;
		public Dictionary<int, List<ProductMaster>> RecipeIdsToProductMasterDict;
	}
}
