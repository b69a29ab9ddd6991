/*
 * Holds optimizer state for one dimension: fixed amounts and objective bounds per material at a
 * site, include and singleblend ingredient data, and restart data per material, consolidated
 * material and nutrient. It also holds a market-price change flag. The constructor and Reset build
 * the same starting state.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Solver;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend
{
	public class RecipeMultiblendDimensionOptimizationData
	{
		public RecipeMultiblendDimensionOptimizationData()
		{
			// Building the state through Reset makes a new object match a freshly reset one.
			Reset();
		}
		/// <summary>
		/// These maps are keyed by material and site only, because the key's equality ignores the
		/// ingredient id.
		/// </summary>
		public ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> FixedAmountsMaterials { get; set; }
		public ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> FixedConsolidatedAmountsMaterials { get; set; }
		public ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> FixedObjectiveLowerValues { get; set; }
		public ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> FixedObjectiveUpperValues { get; set; }
		public List<MultiblendFormulaIngredientData> FormulaIngredientDatasIncludes { get; set; }
		public HashSet<NorrorelTypedId> SingleblendIngredients { get; set; }
		public HashSet<NorrorelTypedId> OptimizableRecipesThatOccurMultipleTimes { get; set; }
		public ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalMaterialData> RestartLocalMaterialDatas { get; set; }
		public ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalSwingData> RestartLocalMaterialSwingDatas { get; set; }
		public ConcurrentDictionary<RestartLocalConsolidatedMaterialKey, RestartLocalConsolidatedMaterialData> RestartLocalConsolidatedMaterialDatas { get; set; }
		public ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalNutrientData> RestartLocalNutrientDatas { get; set; }
		public ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalSwingData> RestartLocalNutrientSwingDatas { get; set; }
		public bool ChangedMarketPrices { get; set; }

		public void Reset()
		{
			// Reset assigns new instances rather than clearing the old ones, so references taken
			// earlier keep their old contents.
			this.FixedAmountsMaterials = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
			this.FixedConsolidatedAmountsMaterials = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
			this.FixedObjectiveLowerValues = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
			this.FixedObjectiveUpperValues = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
			// These two become null rather than empty, so callers must check for null before use.
			this.FormulaIngredientDatasIncludes = null;
			this.SingleblendIngredients = new HashSet<NorrorelTypedId>();
			this.OptimizableRecipesThatOccurMultipleTimes = null;
			this.RestartLocalMaterialDatas = new ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalMaterialData>();
			this.RestartLocalMaterialSwingDatas = new ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalSwingData>();
			this.RestartLocalConsolidatedMaterialDatas = new ConcurrentDictionary<RestartLocalConsolidatedMaterialKey, RestartLocalConsolidatedMaterialData>();
			this.RestartLocalNutrientDatas = new ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalNutrientData>();
			this.RestartLocalNutrientSwingDatas = new ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalSwingData>();
			// The market-price flag returns to false with every reset.
			this.ChangedMarketPrices = false;
		}
	}
}
