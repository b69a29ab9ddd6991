/*
 * Holds the per-order logic behind the internal-constraints grid. It keeps a lookup of the order's
 * internal material constraints by domain key, hands that lookup to each fetched row, and defines
 * one grid column per constraint whose cells read and decorate values through it. Rows are loaded
 * and combinations saved by running shared functions through the state helper with the order's
 * shared state. Rows must pass through MapConstraintsToDomainKey before the grid binds them,
 * because every column expression indexes the row dictionaries by domain key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
	public sealed class ProductionOrderInternalConstraintsController
	{
		private readonly WorkingDataSet _workingDataSet;
		private readonly IProductionOrderStateHelper _viewModelStateHelper;
		private readonly ICanSyncCompositionState _canSyncCompositionState;
		/// <summary>
		/// Read once from the main order at construction; it decides whether columns get the
		/// per-row read-only binding, and its negation is passed to the field builder.
		/// </summary>
		private readonly bool _allowMultilevel;
		private ProductionOrder _productionOrder;
		private Dictionary<string, InternalMaterialConstraint> _internalConstraintsByDomainKey;

		public ProductionOrderInternalConstraintsController(ProductionOrder productionOrder, IProductionOrderStateHelper viewModelStateHelper, ICanSyncCompositionState canSyncCompositionState, WorkingDataSet workingDataSet)
		{
			ProductionOrder = productionOrder;
			_viewModelStateHelper = viewModelStateHelper;
			_canSyncCompositionState = canSyncCompositionState;
			_allowMultilevel = viewModelStateHelper.MainProductionOrder.AllowMultilevel;
			_workingDataSet = workingDataSet;
		}

		public ProductionOrder ProductionOrder
		{
			get => _productionOrder;
			set
			{
				_productionOrder = value;
				// Rebuilt on every assignment. ToDictionary throws if two constraints share a
				// DomainKey, and a null order or constraint list leaves the lookup null.
				_internalConstraintsByDomainKey = _productionOrder?.ProductionOrderInternalMaterialConstraints?.ToDictionary(x => x.DomainKey);
			}
		}

		/// <summary>
		/// Syncs the main order, identified by its Id, which need not be the order this controller
		/// holds.
		/// </summary>
		public Task EnsureSyncedCompositionState() => _canSyncCompositionState.EnsureSyncedCompositionState(_viewModelStateHelper.MainProductionOrder.Id);

		public string CompositionWeightUnitDescription => _workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

		public void MapConstraintsToDomainKey(InternalMaterialConstraintRowCollection internalMaterialConstraintRows)
		{
			foreach (var internalMaterialConstraintRow in internalMaterialConstraintRows)
			{
				// Every row receives the same dictionary instance, so a constraint object is
				// shared by all rows; each row's own visual values are indexed separately by
				// domain key.
				internalMaterialConstraintRow.InternalMaterialConstraintsDic = _internalConstraintsByDomainKey;
				internalMaterialConstraintRow.VisualValuesDic = internalMaterialConstraintRow.VisualValues.ToDictionary(x => x.DomainKey);
			}
		}

		public void SetInternalConstraintColumn(InternalMaterialConstraint internalMaterialConstraint, NorrorelGridContext<InternalMaterialConstraintRow> ctx, Func<RowCellValue, InternalMaterialConstraint, Task> onConstraintEdited, int index)
		{
			var domainKey = internalMaterialConstraint.DomainKey;
			// Picks the caption token: MainSum gives Field_Sum, MainRatio gives Field_Ratio, and
			// any other subtype, MainComb included, gives Field_Comb. The column index is then
			// passed as the token's parameter.
			var token = internalMaterialConstraint.DomainSubTypeName == BestmixInternalMaterialConstraintType.MainSum.Name
				? BestmixToken.Field_Sum
				: internalMaterialConstraint.DomainSubTypeName == BestmixInternalMaterialConstraintType.MainRatio.Name
					? BestmixToken.Field_Ratio
					: BestmixToken.Field_Comb;

			// The constraint Id, as text, keys the column's dynamic user setting, while DomainKey
			// names the field and indexes the row dictionaries.
			var key = internalMaterialConstraint.Id.ToString();
			// The constraint values the decorator reads, handed over with it so the decoration is
			// tied to these values as well as to the cell value.
			var boundProperties = new System.Linq.Expressions.Expression<Func<IInternalMaterialConstraintRow, object>>[]
			{
				x => x.InternalMaterialConstraintsDic[domainKey].VisualMinimum,
				x => x.InternalMaterialConstraintsDic[domainKey].VisualMaximum,
				x => x.InternalMaterialConstraintsDic[domainKey].VisualLowerLimit,
				x => x.InternalMaterialConstraintsDic[domainKey].VisualUpperLimit,
				x => x.InternalMaterialConstraintsDic[domainKey].NumberUsed,
				x => x.InternalMaterialConstraintsDic[domainKey].VisualAmountOnType
			};

			var field = ctx.AddFieldVariableType(domainKey, token.WithParams(index),
					x => x.VisualValuesDic[domainKey].VisualValue,
					x => x.VisualValuesDic[domainKey].DataType,
					x => x.VisualValuesDic[domainKey].ListValues,
					x => x.NumberOfDecimals,
					null,
					!_allowMultilevel,
					arg => onConstraintEdited(arg, internalMaterialConstraint))
				.WithDecorator(x => InternalMaterialRestrictionsDecorator(x, domainKey), boundProperties)
				.WithSimpleLookUp(true)
				.WithAllowNullInputBindingPath(nameof(InternalMaterialConstraintRow.CanSetNull))
				.WithHasDynamicUserSetting(key);
			field.IsSortable = false;
			if (!_allowMultilevel)
			{
				// Per-row read-only state is bound only when multilevel is off; with multilevel
				// on, no dynamic read-only binding is added.
				field.WithDynamicIsReadonly<InternalMaterialConstraintRow>(x => x.IsReadOnly);
			}
		}

		public static NorrorelGridCellDecoration InternalMaterialRestrictionsDecorator(RowCellValue x, string domainKey)
		{
			var currentRow = (InternalMaterialConstraintRow)x.CurrentRow;
			var internalMaterialConstraint = currentRow.InternalMaterialConstraintsDic.GetValueForKey(domainKey);
			var verticalMinimum = internalMaterialConstraint?.VisualMinimum;
			var verticalMaximum = internalMaterialConstraint?.VisualMaximum;
			// MainComb constraints use NumberUsed as the quantity, and other subtypes use
			// VisualAmountOnType. If the lookup returns null, the minimum, maximum and quantity
			// are all null.
			var verticalQuantity = internalMaterialConstraint?.DomainSubTypeName == BestmixInternalMaterialConstraintType.MainComb.Name
				? internalMaterialConstraint?.NumberUsed == null ? default(double?) : internalMaterialConstraint.NumberUsed
				: internalMaterialConstraint?.VisualAmountOnType;

			return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
				currentRow.FieldName,
				verticalMinimum,
				verticalMaximum,
				null,
				null,
				verticalQuantity,
				currentRow,
				null,
				null,
				null,
				null,
				null,
				null,
				null,
				false,
				null,
				null,
				null,
				null,
				false,
				null,
				false,
				null,
				false,
				true,
				null,
				null,
				null,
				null,
				default(OptimizationType),
				null,
				null,
				null,
				false));
		}

		public async Task<InternalMaterialConstraintRowCollection> GetInternalConstraintRows(string constraintType)
		{
			var result = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderGetInternalConstraints, ProductionOrder, new FunctionArgument().WithString(constraintType));
			// On success the result JSON is deserialized into the row collection; on failure the
			// caller receives null rather than an exception.
			if (result.Success) return result.Result.Json.FromJson<InternalMaterialConstraintRowCollection>();
			return null;
		}

		public async Task SetInternalMaterialConstraintCombination(ProductionOrderSetInternalMaterialConstraintCombinationArg setConstraintsArg)
		{
			// The function result is not inspected, so a failed call does not reach the caller.
			await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSetInternalMaterialConstraintCombination, ProductionOrder, setConstraintsArg);
		}

		public void OnProductChanged()
		{
			// Rebuilds only the lookup and keeps the current order; unlike the setter, it
			// dereferences the order and its list without null checks. Rows mapped earlier keep
			// the old dictionary until MapConstraintsToDomainKey runs again.
			_internalConstraintsByDomainKey = ProductionOrder.ProductionOrderInternalMaterialConstraints.ToDictionary(x => x.DomainKey);
		}
	}
}
