/*
 * Nested helper classes for ProductionOrdersOptimizer, each holding state in public fields and
 * exposing small predicates, mappers and accumulators that the optimizer passes to LINQ queries
 * and ForEach calls. LotPricingClosure picks out lots hit by negative material or lot constraints,
 * maps lot ids to a material typed id, and records lot prices from that mapping.
 * LotConstraintPreparer walks a production order and, recursively, its included production orders,
 * capping lot maximums, lowering lot minimums and narrowing Use. The public fields are not
 * initialised here, so callers must assign them before any method runs.
 */
#region

using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.DomainObjectObservers;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Mapping.Mapper;
using Bestmix.Business.Extensions;
using Bestmix.Business.Facades;
using Bestmix.Business.Facades.ImportExport;
using Bestmix.Business.ObjectSetsAndObservers;
using Bestmix.Business.UpdateExtensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.ProductionOrders;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Optimization;
using Bestmix.Optimization.Solvers;
#endregion

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

/// <summary>
/// Optimizes production orders by solving mathematical constraint problems
/// to determine optimal lot combinations and quantities.
/// </summary>
public partial class ProductionOrdersOptimizer
{
	private sealed partial class LotPricingClosure
	{
		/// <summary>
		/// Keeps used material constraints with a negative Minimum or Maximum, joins them to lots
		/// by the lot's linked material typed id, then keeps only lots whose MaterialTypedId also
		/// appears in a used lot constraint; a lot is yielded once per matching pair, so it can
		/// repeat.
		/// </summary>
		internal IEnumerable<Bestmix.Domain.DomainObjects.Procision.Lot> GetLotsWithNegativeMaterialConstraints(Bestmix.Domain.DomainObjects.Procision.ProductionOrder po)
		{
			return po.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where((Bestmix.Domain.Blobs.MaterialConstraint x) => x.Use).Where(delegate(Bestmix.Domain.Blobs.MaterialConstraint x)
			{
				double? minimum2 = x.Minimum;
				double num2 = 0.0;
				return minimum2.GetValueOrDefault() < num2 && minimum2.HasValue || (minimum2 = x.Maximum, num2 = 0.0, minimum2.GetValueOrDefault() < num2 && minimum2.HasValue);
			})
				.Join(lots, (Bestmix.Domain.Blobs.MaterialConstraint x) => x.MaterialTypedId, (Bestmix.Domain.DomainObjects.Procision.Lot lot) => lot.LinkedMaterialTypedId, (Bestmix.Domain.Blobs.MaterialConstraint _, Bestmix.Domain.DomainObjects.Procision.Lot lot) => lot)
				.Join(po.ProductionOrderLotConstraints.Where((Bestmix.Domain.Blobs.MaterialConstraint x) => x.Use), (Bestmix.Domain.DomainObjects.Procision.Lot x) => x.MaterialTypedId, (Bestmix.Domain.Blobs.MaterialConstraint x) => x.MaterialTypedId, (Bestmix.Domain.DomainObjects.Procision.Lot lot, Bestmix.Domain.Blobs.MaterialConstraint _) => lot);
		}

		/// <summary>
		/// Applies the same negative-bound test to used lot constraints, but joins on constraint Id
		/// against lot Id, so only lots constrained directly are returned.
		/// </summary>
		internal IEnumerable<Bestmix.Domain.DomainObjects.Procision.Lot> GetLotsWithNegativeLotConstraints(Bestmix.Domain.DomainObjects.Procision.ProductionOrder po)
		{
			return po.ProductionOrderLotConstraints.Where((Bestmix.Domain.Blobs.MaterialConstraint x) => x.Use).Where(delegate(Bestmix.Domain.Blobs.MaterialConstraint x)
			{
				double? minimum = x.Minimum;
				double num = 0.0;
				// Maximum is checked only when Minimum is null or not negative; for example,
				// Minimum 5 with Maximum -2 still passes through the Maximum branch.
				if (!(minimum.GetValueOrDefault() < num) || !minimum.HasValue)
				{
					minimum = x.Maximum;
					num = 0.0;
					return minimum.GetValueOrDefault() < num && minimum.HasValue;
				}
				return true;
			})
				.Join(lots, (Bestmix.Domain.Blobs.MaterialConstraint x) => x.Id, (Bestmix.Domain.DomainObjects.Procision.Lot x) => x.Id, (Bestmix.Domain.Blobs.MaterialConstraint _, Bestmix.Domain.DomainObjects.Procision.Lot lot) => lot);
		}

		internal void MapLotToLinkedMaterial(Bestmix.Domain.DomainObjects.Procision.Lot lot)
		{
			// Dictionary.Add throws on a repeated lot id, so each lot must be mapped once, through
			// either this method or MapLotToProductMaterial.
			lotIdToLinkedMaterialTypedIdMapper.Add(lot.Id, lot.LinkedMaterialTypedId);
		}

		/// <summary>
		/// Lots without a ProductMasterId return false, which keeps MapLotToProductMaterial from
		/// reading a null ProductMasterId.Value.
		/// </summary>
		internal bool HasProductMaterial(Bestmix.Domain.DomainObjects.Procision.Lot lot)
		{
			if (lot.ProductMasterId.HasValue)
			{
				return productMaterialsByProductMasterId.ContainsKey(lot.ProductMasterId.Value);
			}
			return false;
		}

		internal void MapLotToProductMaterial(Bestmix.Domain.DomainObjects.Procision.Lot lot)
		{
			lotIdToLinkedMaterialTypedIdMapper.Add(lot.Id, productMaterialsByProductMasterId.GetValueForKey(lot.ProductMasterId.Value));
		}

		internal void AddLotPrice(Bestmix.Domain.DomainObjects.Procision.Lot x)
		{
			// The price's material id is looked up from lotIdToLinkedMaterialTypedIdMapper, so the
			// lot is expected to be mapped before its price is added; a null ingredient price list
			// id becomes 0.
			prices.Add(new PriceData(ador.adop.adoh.adoa.ingredientPricelistId.GetValueOrDefault(), ador.productionOrderCanOptimize.SiteId, -1, lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(x.Id).Id, x.Id)
			{
				VisualPriceOnProduct = visualPriceByLotId.GetValueForKey(x.Id)
			});
		}

		internal (NorrorelTypedId SolverColumnId, List<SolverColumn> SolverColumns) GetSolverColumnsForTypedId(NorrorelTypedId x)
		{
			// Pairs the id with every solver column whose BaseIdTree holds an entry with the same
			// Id; only the numeric Id is compared, not the type part of the typed id.
			return new(x, solverColumns.Where((SolverColumn z) => z.BaseIdTree.Any((Tuple<string, NorrorelTypedId> y) => y.Item2.Id == x.Id)).ToList());
		}
	}

	private sealed class ShelfLifeDateClosure
	{
		public DateTime defaultFEFODate;

		internal DateTime? GetShelfLifeDate(Bestmix.Domain.DomainObjects.Procision.Lot lot)
		{
			// A lot without a shelf-life date falls back to defaultFEFODate, so the nullable
			// result is never null.
			return lot.ShelflifeDate.GetValueOrDefault(defaultFEFODate);
		}
	}

	private sealed class BasalParameterClosure
	{
		public int? parameterForBasalId;

		/// <summary>
		/// Reads the boolean parameter selected by parameterForBasalId; a missing value, or one
		/// that is not a bool, sets HasTotalOnSub to false. parameterForBasalId must be set, since
		/// .Value throws on null.
		/// </summary>
		internal void SetHasTotalOnSub(ProductionOrderCanOptimize x)
		{
			bool? value = x.ProductionOrder.ParameterValues.GetByDomainKey(new ParameterValue(parameterForBasalId.Value).DomainKey)?.Value as bool?;
			x.HasTotalOnSub = value.GetValueOrDefault();
		}

		internal void UpdateHasTotalOnSub(ProductionOrderCanOptimize x)
		{
			bool? value = x.ProductionOrder.ParameterValues.GetByDomainKey(new ParameterValue(parameterForBasalId.Value).DomainKey)?.Value as bool?;
			x.HasTotalOnSub = value.GetValueOrDefault();
		}
	}

	private sealed class ZeroBasalQuantityFilter
	{
		public HashSet<int> ids;

		internal bool HasZeroBasalQuantity(ProductionOrderCanOptimize x)
		{
			// A clone (non-zero CloneFromId) is checked by its source order's id, so clones of a
			// listed order match as well; a null BasalQuantity counts as zero.
			if (ids.Contains((x.CloneFromId == 0) ? x.Id : x.CloneFromId))
			{
				return x.ProductionOrder.BasalQuantity.GetValueOrDefault() == 0.0;
			}
			return false;
		}
	}

	private sealed class DuplicateProductTracker
	{
		public Dictionary<int, int> products;

		public HashSet<NorrorelTypedId> optimizableProductionOrdersThatOccurMultipleTimes;

		/// <summary>
		/// The first order seen for a product becomes the reference with CloneFromId 0; later ones
		/// point to it. Example: orders 7 and 9 share product 3, so 9 gets CloneFromId 7 and the
		/// typed id for 7 is added to the set.
		/// </summary>
		internal void RegisterProduct(ProductionOrderCanOptimize x)
		{
			int value;
			if (!products.TryGetValue(x.Product.Id, out value))
			{
				products.Add(x.Product.Id, value = x.Id);
				x.CloneFromId = 0;
				return;
			}
			optimizableProductionOrdersThatOccurMultipleTimes.Add(NorrorelTypedId.Create(x.ProductionOrder.GetMappedDomainType(), value));
			x.CloneFromId = value;
		}
	}

	private sealed class LotQuantityConstraintBuilder
	{
		public Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic;

		public SubOptimal subOptimal;

		public Dictionary<int, Bestmix.Domain.DomainObjects.Procision.Lot> allLotsById;

		public double totalWeight;

		public ISolverMatrix solverMatrix;

		/// <summary>
		/// Builds one solver constraint per lot bounding the sum of all that lot's columns; a lot
		/// constraint with neither Minimum nor Maximum is treated as absent.
		/// </summary>
		internal void AddLotQuantityConstraint(KeyValuePair<int, List<SolverColumn>> x)
		{
			MaterialConstraint materialConstraint = productionOrderLotConstraintsDic.GetValueForKey(x.Key);
			if (materialConstraint != null && !materialConstraint.Minimum.HasValue && !materialConstraint.Maximum.HasValue)
			{
				materialConstraint = null;
			}
			// The constraint is skipped only when the lot has at most one column, no usable
			// constraint, and subOptimal is not IgnoreMinMaxLotLowerUpperAndConstraints.
			if (x.Value.Count <= 1 && subOptimal != SubOptimal.IgnoreMinMaxLotLowerUpperAndConstraints && materialConstraint == null)
			{
				return;
			}
			SolverTerm solverTerm = default(SolverTerm);
			x.Value.ForEach(delegate(SolverColumn y)
			{
				SolverTerm.Add(ref solverTerm, y.SolverVariable);
			});
			double? num2 = materialConstraint?.Minimum;
			double num3 = ProductionOrdersOptimizer.AvailableQuantity(allLotsById[x.Key].AvailableQuantity, totalWeight, materialConstraint);
			ISolverMatrix solverMatrix = this.solverMatrix;
			string name = $"LotQuantity{x.Key}";
			// Without a minimum the left side is null, leaving only the upper bound. Example: lot
			// 12 with columns a and b and Minimum 10 gives LotQuantity12 as 10 <= a + b <=
			// available quantity.
			SolverTerm left = (num2.HasValue ? ((SolverTerm)num2.GetValueOrDefault()) : null);
			SolverTerm right2 = ((SolverTerm)num3);
			solverMatrix.AddConstraint(name, left <= solverTerm <= right2);
		}
	}

	private sealed class SolverTermAccumulator
	{
		public SolverTerm solverTerm;

		/// <summary>
		/// Adds by reference so the field keeps growing across calls, for example when passed to
		/// ForEach over a lot's columns.
		/// </summary>
		internal void Add(SolverColumn y)
		{
			SolverTerm.Add(ref solverTerm, y.SolverVariable);
		}
	}

	private sealed class GenericSolverTermAccumulator<T> where T : IHasMaterialTypedId, IHasUseMinMaxLowerUpperLimit
	{
		public SolverTerm solverTerm;

		internal void Add(SolverColumn y)
		{
			SolverTerm.Add(ref solverTerm, y.SolverVariable);
		}
	}

	private sealed class ConsecutiveLotFilter
	{
		public HashSet<int> consecutiveLots;

		/// <summary>
		/// Keeps groups whose key is in consecutiveLots and that hold at least three entries.
		/// </summary>
		internal bool HasEnoughConsecutiveLots(IGrouping<int, (ProductionOrderCanOptimize ProductionOrderCanOptimize, int ProductId)> x)
		{
			if (consecutiveLots.Contains(x.Key))
			{
				return !(x.Count() < 3);
			}
			return false;
		}
	}

	private sealed class LotStatusFilter
	{
		public List<(HashSet<int> ProductIds, HashSet<int> StatusIds)> filter;

		internal bool Matches(Bestmix.Domain.DomainObjects.Procision.Lot x)
		{
			// A lot matches when any entry lists both its TemplateId among the product ids and its
			// StatusId among the status ids; a null StatusId is checked as 0.
			return filter.Any(((HashSet<int> ProductIds, HashSet<int> StatusIds) y) => y.ProductIds.Contains(x.TemplateId) && y.StatusIds.Contains(x.StatusId ?? 0));
		}
	}

	private sealed class LotConstraintPreparer
	{
		public List<Bestmix.Domain.DomainObjects.Procision.Lot> lots;

		public Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper;

		public Dictionary<int, Bestmix.Domain.DomainObjects.Procision.Lot> allLotsById;

		public double? maxTotalWeight;

		public Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic;

		public HashSet<int?> allowedStatuses;

		public Dictionary<int, Bestmix.Domain.DomainObjects.StorageBin> storageBinsById;

		public ProductionOrderCanOptimize productionOrderCanOptimize;

		/// <summary>
		/// First gathers, from the current order's material constraints, lots forced to zero and
		/// lots with a negative minimum factor, then adjusts each used lot constraint. Example:
		/// Minimum -0.1 and LowerLimit -0.05 store -0.1; with maxTotalWeight 2000 the lot's Minimum
		/// becomes -200 unless it is already lower.
		/// </summary>
		internal void PrepareLotConstraints(ProductionOrderCanOptimize productionOrderCanOptimizeCurrent)
		{
			HashSet<int> lotIdsWithMaxOnMaterialZero = new HashSet<int>();
			Dictionary<int, double> lotIdsWithNegativeMinOnMaterial = new Dictionary<int, double>();
			productionOrderCanOptimizeCurrent.ProductionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints()
				.ForEach(delegate(MaterialConstraint x)
				{
					double? maximum = x.Maximum;
					// A maximum within 1E-06 of zero, or an unused material constraint, forces
					// every lot linked to that material to an available quantity of 0 below.
					if ((maximum.HasValue && System.Math.Abs(maximum.Value) <= 1E-06) || !x.Use)
					{
						lotIdsWithMaxOnMaterialZero.AddRange(lots.Where((Bestmix.Domain.DomainObjects.Procision.Lot y) => lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == x.MaterialTypedId).Select((Bestmix.Domain.DomainObjects.Procision.Lot y) => y.Id));
					}
					double? minimum = x.Minimum;
					double? lowerLimit = x.LowerLimit;
					if ((minimum.HasValue && minimum.Value < 0.0) || (lowerLimit.HasValue && lowerLimit.Value < 0.0))
					{
						lots.Where((Bestmix.Domain.DomainObjects.Procision.Lot y) => lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == x.MaterialTypedId).ForEach(delegate(Bestmix.Domain.DomainObjects.Procision.Lot y)
						{
							// The smaller of Minimum and LowerLimit is stored, with null read as
							// 0; a later constraint on the same material overwrites the earlier
							// entry.
							lotIdsWithNegativeMinOnMaterial[y.Id] = System.Math.Min(x.Minimum.GetValueOrDefault(), x.LowerLimit.GetValueOrDefault());
						});
					}
				});
			foreach (MaterialConstraint item in productionOrderCanOptimizeCurrent.MaterialConstraints.Where((MaterialConstraint x) => x.Use))
			{
				if (item.IsProductionOrder)
				{
					// Included orders are resolved from the root productionOrderCanOptimize field,
					// not the current order, and their constraints are processed by the same
					// method.
					ProductionOrderCanOptimize po = (ProductionOrderCanOptimize)(object)productionOrderCanOptimize.GetSelfOrInclude(item.MaterialTypedId);
					PrepareLotConstraints(po);
					continue;
				}
				Bestmix.Domain.DomainObjects.Procision.Lot value = allLotsById.GetValueForKey(item.Id);
				if (value == null)
				{
					continue;
				}
				item.ConstraintTypeName = ((NorrorelEnum)BestmixFormulaMaterialConstraintType.Absolute).Name;
				// The new maximum only ever lowers an existing Maximum, or fills it in when it is
				// null.
				double num = (lotIdsWithMaxOnMaterialZero.Contains(value.Id) ? 0.0 : ProductionOrdersOptimizer.AvailableQuantity(value.AvailableQuantity, maxTotalWeight, productionOrderLotConstraintsDic.GetValueForKey(value.Id)));
				double? maximum = item.Maximum;
				if (!maximum.HasValue || num < maximum.GetValueOrDefault())
				{
					item.Maximum = num;
				}
				if (lotIdsWithNegativeMinOnMaterial.TryGetValue(value.Id, out var value2))
				{
					// If maxTotalWeight is null the product is null and the lifted comparison is
					// false, so an existing Minimum stays unchanged.
					double? minimum = maxTotalWeight * value2;
					if (!item.Minimum.HasValue || minimum < item.Minimum)
					{
						item.Minimum = minimum;
					}
				}
				// AND-assignment means SetLotUse can switch a constraint off but never switch it
				// back on.
				item.Use &= ProductionOrdersOptimizer.SetLotUse(productionOrderCanOptimize, productionOrderCanOptimizeCurrent, item, allowedStatuses, value, storageBinsById);
			}
		}
	}

	private sealed class MaterialLimitCollector
	{
		public HashSet<int> lotIdsWithMaxOnMaterialZero;

		public Dictionary<int, double> lotIdsWithNegativeMinOnMaterial;

		public LotConstraintPreparer preparer;

		/// <summary>
		/// Repeats the first pass of PrepareLotConstraints as a standalone step, reading lots and
		/// the lot-to-material map from preparer and writing into the two collections assigned to
		/// this instance.
		/// </summary>
		internal void CollectMaterialLimits(MaterialConstraint x)
		{
			double? maximum = x.Maximum;
			if ((maximum.HasValue && System.Math.Abs(maximum.Value) <= 1E-06) || !x.Use)
			{
				lotIdsWithMaxOnMaterialZero.AddRange(preparer.lots.Where((Bestmix.Domain.DomainObjects.Procision.Lot y) => preparer.lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == x.MaterialTypedId).Select((Bestmix.Domain.DomainObjects.Procision.Lot y) => y.Id));
			}
			double? minimum = x.Minimum;
			double? lowerLimit = x.LowerLimit;
			if ((minimum.HasValue && minimum.Value < 0.0) || (lowerLimit.HasValue && lowerLimit.Value < 0.0))
			{
				preparer.lots.Where((Bestmix.Domain.DomainObjects.Procision.Lot y) => preparer.lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(y.Id) == x.MaterialTypedId).ForEach(delegate(Bestmix.Domain.DomainObjects.Procision.Lot y)
				{
					lotIdsWithNegativeMinOnMaterial[y.Id] = System.Math.Min(x.Minimum.GetValueOrDefault(), x.LowerLimit.GetValueOrDefault());
				});
			}
		}
	}

	private sealed partial class OptimizeClosure
	{
		public ProductionOrdersOptimizer optimizer;

		public List<Bestmix.Domain.DomainObjects.Procision.Lot> lots;

		public Dictionary<int, NorrorelTypedId> lotIdToLinkedMaterialTypedIdMapper;

		public HashSet<int> notUsedLots;

		public bool reportUnavailableMaterials;

		public ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizerOptimizeResult;

		public bool checkQuantity;

		public int? procisionReferenceNutrientId;

		public double productReferenceExternalConstraintFactor;

		public double minTotalWeight;

		public int id;

		public SubOptimal subOptimal;

		/// <summary>
		/// Delegates to the optimizer's _hasMinMaxLowerUpperLimit check with false as the second
		/// argument, in a shape usable as a Where predicate over constraints.
		/// </summary>
		internal bool HasRestriction(MaterialConstraint x)
		{
			return optimizer._hasMinMaxLowerUpperLimit.HasRestriction(x, false);
		}
	}
}
