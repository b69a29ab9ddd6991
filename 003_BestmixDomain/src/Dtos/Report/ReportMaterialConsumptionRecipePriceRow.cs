/*
 * Holds a price row keyed by recipe and dimension, with the recipe, dimension and article found by
 * list lookup. MergeRecipeAndActiveProductRows joins a list of recipe prices with a list of
 * product prices. It emits one row per distinct key and copies each side's Price into RecipePrice
 * or ProductPrice.
 */
using System.Linq;
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos.Report;

public class ReportMaterialConsumptionRecipePriceRow : BlobValue {
	private int _recipeId;

	private int? _dimensionId;

	private double? _price;

	private double? _recipePrice;

	private double? _productPrice;

	[DomainKeyField(1)]
	public int RecipeId {
		get => this._recipeId;
		set {
			if (this._recipeId == value) return;
			this._recipeId = value;
			// RecipeId is part of the key, and Article is reached through Recipe, so both derived
			// lookups are re-announced.
			this.NotifyOfPropertyChange("DomainKey");
			this.NotifyOfPropertyChange(nameof(Recipe));
			this.NotifyOfPropertyChange(nameof(Article));
			this.NotifyOfPropertyChange(nameof(RecipeId));
		}
	}

	[DomainKeyField(2)]
	public int? DimensionId {
		get => this._dimensionId;
		set {
			if (this._dimensionId == value) return;
			this._dimensionId = value;
			this.NotifyOfPropertyChange("DomainKey");
			this.NotifyOfPropertyChange(nameof(Dimension));
			this.NotifyOfPropertyChange(nameof(DimensionId));
		}
	}

	[JsonIgnore]
	public ListRecipe Recipe => this.GetListObject<ListRecipe>(this.RecipeId);

	[JsonIgnore]
	public ListDimension Dimension => this.GetListObject<ListDimension>(this.DimensionId);

	[JsonIgnore]
	public ListArticle Article => this.GetListObject<ListArticle>((this.Recipe as IHasArticle)?.ArticleId);

	public double? Price {
		get => this._price;
		set {
			if (this._price == value) return;
			this._price = value;
			this.NotifyOfPropertyChange(nameof(Price));
		}
	}

	public double? RecipePrice {
		get => this._recipePrice;
		set {
			if (this._recipePrice == value) return;
			this._recipePrice = value;
			this.NotifyOfPropertyChange(nameof(RecipePrice));
		}
	}

	public double? ProductPrice {
		get => this._productPrice;
		set {
			if (this._productPrice == value) return;
			this._productPrice = value;
			this.NotifyOfPropertyChange(nameof(ProductPrice));
		}
	}

	public override string DomainKey => OverwritableObject.CreateDomainKey(this.RecipeId, this.DimensionId);

	public static IEnumerable<ReportMaterialConsumptionRecipePriceRow> MergeRecipeAndActiveProductRows(
		List<ReportMaterialConsumptionRecipePriceRow> recipePriceRows,
		List<ReportMaterialConsumptionRecipePriceRow> productPriceRows)
	{
		List<ReportMaterialConsumptionRecipePriceRow> rows = new List<ReportMaterialConsumptionRecipePriceRow>();
		// ToDictionary throws if one input list holds two rows with the same DomainKey, so each
		// list must be unique by recipe and dimension.
		Dictionary<string, ReportMaterialConsumptionRecipePriceRow> recipePriceRowLookup =
			recipePriceRows.ToDictionary(x => x.DomainKey);
		Dictionary<string, ReportMaterialConsumptionRecipePriceRow> productPriceRowLookup =
			productPriceRows.ToDictionary(x => x.DomainKey);

		// Keys come out in first-seen order, recipe rows before product rows: recipe keys A, B and
		// product keys B, C give rows A (recipe price only), B (both), C (product price only).
		foreach (string key in recipePriceRows.Concat(productPriceRows).Select(x => x.DomainKey).Distinct())
		{
			ReportMaterialConsumptionRecipePriceRow recipeRow = recipePriceRowLookup.GetValueOrDefault(key);
			// Each key comes from at least one of the two lists, so recipeRow and productRow are
			// never both null.
			ReportMaterialConsumptionRecipePriceRow productRow = productPriceRowLookup.GetValueOrDefault(key);

			// Identity is taken from the recipe row when present, and the merged row's own Price
			// stays unset.
			rows.Add(new ReportMaterialConsumptionRecipePriceRow
			{
				RecipeId = recipeRow?.RecipeId ?? productRow.RecipeId,
				DimensionId = recipeRow != null ? recipeRow.DimensionId : productRow.DimensionId,
				RecipePrice = recipeRow?.Price,
				ProductPrice = productRow?.Price
			});
		}

		return rows;
	}
}
