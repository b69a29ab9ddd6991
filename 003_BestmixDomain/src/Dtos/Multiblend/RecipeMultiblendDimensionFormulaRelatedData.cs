/*
 * Caches formula-related data for one dimension: prices, changed prices, ingredient caches, links
 * from included recipes and products to their main formulas, material trees, visual amounts and
 * swing references and deviations. Reset empties every collection in place.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Solver;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend
{
	public class RecipeMultiblendDimensionFormulaRelatedData
	{
		/// <summary>
		/// The hierarchy helper argument is not stored here.
		/// </summary>
		public RecipeMultiblendDimensionFormulaRelatedData(HierarchyHelper siteHierarchyHelper)
		{
			// A three-level price cache: two integer keys, then a material typed id, leading to
			// PriceData.
			PricesCacheBySiteAndPriceListId = new ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>();
			this.ChangedPrices = new List<ChangedPriceData>();
			IngredientsCacheByMainFormulaTypedId = new ConcurrentDictionary<NorrorelTypedId, FormulaIngredientsCache>();
			MainRecipeIdsForIncludedRecipeId = new ConcurrentDictionary<int, HashSet<int>>();
			MainRecipeIdsForOptimizableIncludedRecipeId = new ConcurrentDictionary<int, HashSet<int>>();
			MainFormulaTypedIdsForIncludedProductId = new ConcurrentDictionary<int, HashSet<NorrorelTypedId>>();
			TypedIdMappingForOwnLevelOfIncludedRecipeId = new ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, NorrorelTypedId>>();
			MaterialTreeByMainFormulaTypedId = new ConcurrentDictionary<NorrorelTypedId, MaterialTree>();
			// Unlike the other maps, this one is a plain Dictionary and is not thread-safe.
			VisualAmountsMainByMainFormulaTypedId = new Dictionary<NorrorelTypedId, Dictionary<int, VisualAmountsMainNodeData>>();
			SwingReferencesByRecipeId = new ConcurrentDictionary<int, SwingReferences>();
			SwingDeviationsByRecipeId = new ConcurrentDictionary<int, SwingDeviations>();
		}

		/// <summary>
		/// Settable, so code elsewhere may replace the cache or set it to null.
		/// </summary>
		public ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
			PricesCacheBySiteAndPriceListId
		{
			get;
			set;
		}

		public List<ChangedPriceData> ChangedPrices { get; set; }
		public ConcurrentDictionary<NorrorelTypedId, FormulaIngredientsCache> IngredientsCacheByMainFormulaTypedId { get; set; }
		/// <summary>
		/// These collections are get-only, so they keep one instance for the object's life and are
		/// emptied in place.
		/// </summary>
		public ConcurrentDictionary<int, HashSet<int>> MainRecipeIdsForIncludedRecipeId { get; }
		public ConcurrentDictionary<int, HashSet<int>> MainRecipeIdsForOptimizableIncludedRecipeId { get; }
		public ConcurrentDictionary<int, HashSet<NorrorelTypedId>> MainFormulaTypedIdsForIncludedProductId { get; }
		public ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, NorrorelTypedId>> TypedIdMappingForOwnLevelOfIncludedRecipeId { get; }
		public ConcurrentDictionary<NorrorelTypedId, MaterialTree> MaterialTreeByMainFormulaTypedId { get; }
		public Dictionary<NorrorelTypedId, Dictionary<int, VisualAmountsMainNodeData>> VisualAmountsMainByMainFormulaTypedId { get; }
		public ConcurrentDictionary<int, SwingReferences> SwingReferencesByRecipeId { get; }
		public ConcurrentDictionary<int, SwingDeviations> SwingDeviationsByRecipeId { get; }

		public void Reset()
		{
			// The null-conditional calls cover the three settable members, which may have been set
			// to null; the get-only ones are never null.
			this.PricesCacheBySiteAndPriceListId?.Clear();
			this.ChangedPrices?.Clear();
			this.IngredientsCacheByMainFormulaTypedId?.Clear();
			this.MainRecipeIdsForIncludedRecipeId.Clear();
			this.MainRecipeIdsForOptimizableIncludedRecipeId.Clear();
			this.MainFormulaTypedIdsForIncludedProductId.Clear();
			this.TypedIdMappingForOwnLevelOfIncludedRecipeId.Clear();
			this.MaterialTreeByMainFormulaTypedId.Clear();
			this.VisualAmountsMainByMainFormulaTypedId.Clear();
			this.SwingReferencesByRecipeId.Clear();
			this.SwingDeviationsByRecipeId.Clear();
		}
	}
}
