/*
 * Holds the per-dimension state of a multiblend recipe: formulas, recipe-to-dimension and
 * active-product lookups, forecast data, pricelist ids and a contract stock cache. It also holds
 * change tracking, the production comparison, formula-related caches and optimizer data. The
 * concurrent dictionaries can be filled from several threads. Reset clears the formula and
 * comparison state, while ClearSolverData clears only the optimizer data.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Stocklists;
using Bestmix.Domain.Trackers.Formula;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Domain.Dtos.Multiblend
{
	public class RecipeMultiblendDimensionData
	{
		public RecipeMultiblendDimensionData(HierarchyHelper siteHierarchyHelper)
		{
			SiteHierarchyHelper = siteHierarchyHelper;
			Formulas = new ConcurrentDictionary<NorrorelTypedId, FormulaData>();
			RecipeDimensionIdByRecipeId = new ConcurrentDictionary<int, int>();
			// The formula-related data receives the same site hierarchy helper that this object
			// holds.
			DimensionFormulaRelatedData = new RecipeMultiblendDimensionFormulaRelatedData(this.SiteHierarchyHelper);
			ActiveProductTypedIdByRecipeId = new ConcurrentDictionary<int, NorrorelTypedId>();
			ActiveProductTypedIdByProductMasterId = new ConcurrentDictionary<int, NorrorelTypedId>();
			ChangedForecastValues = new ForecastValueCollection();
			RecipeDimensionChanges = new FormulaChangesTracker();
			CompareWithProduction = new RecipeMultiblendCompareWithProduction();
			this.RecipeMultiblendDimensionOptimizationData = new RecipeMultiblendDimensionOptimizationData();
			// The contract stock cache starts with an empty site-values dictionary and an empty
			// material collection, never null.
			MultiblendContractStockCache = new StockCache() { StocklistSiteValuesBySiteId = new Dictionary<int, DomainObjects.StocklistSiteValues>(), Materials = new FormulaProjectMaterialCollection() };
		}
		public HierarchyHelper SiteHierarchyHelper { get; private set; }

		public ConcurrentDictionary<NorrorelTypedId, FormulaData> Formulas { get; private set; }
		public ConcurrentDictionary<int, int> RecipeDimensionIdByRecipeId { get; private set; }
		public RecipeMultiblendDimensionFormulaRelatedData DimensionFormulaRelatedData { get; private set; }
		public ConcurrentDictionary<int, NorrorelTypedId> ActiveProductTypedIdByRecipeId { get; private set; }
		public ConcurrentDictionary<int, NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; private set; }
		public ForecastList ForecastList { get; set; }
		public ForecastValueCollection ChangedForecastValues { get; private set; }
		public int IngredientPricelistId { get; set; }
		public int? StockPricelistId { get; set; }
		public int? ContractStockPricelistId { get; set; }
		public int? TransferPricelistId { get; set; }
		public StockCache MultiblendContractStockCache { get; set; }
		public FormulaChangesTracker RecipeDimensionChanges { get; private set; }
		public RecipeMultiblendCompareWithProduction CompareWithProduction { get; private set; }
		public RecipeMultiblendDimensionOptimizationData RecipeMultiblendDimensionOptimizationData { get; private set; }

		/// <summary>
		/// Runs synchronously and returns a completed task. RecipeDimensionIdByRecipeId,
		/// ForecastList, the pricelist ids, the contract stock cache and the optimization data are
		/// left untouched.
		/// </summary>
		public Task Reset()
		{
			this.Formulas.Clear();
			this.ActiveProductTypedIdByRecipeId.Clear();
			this.ActiveProductTypedIdByProductMasterId.Clear();
			this.ChangedForecastValues.Clear();
			this.RecipeDimensionChanges.Reset();
			this.DimensionFormulaRelatedData.Reset();
			// Resets consumption, prices and analysis of the comparison, but not its supply
			// values.
			this.CompareWithProduction.ResetProductConsumption();
			this.CompareWithProduction.ResetProductPrices();
			this.CompareWithProduction.ResetProductAnalysis();
			return Task.CompletedTask;
		}

		public void ClearSolverData()
		{
			// Clears optimizer data separately from Reset, which does not touch it.
			this.RecipeMultiblendDimensionOptimizationData.Reset();
		}
	}
}
