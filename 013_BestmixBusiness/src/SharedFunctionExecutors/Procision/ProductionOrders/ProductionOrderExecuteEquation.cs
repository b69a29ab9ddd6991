/*
 * Runs one equation against a main production order in client-side shared state and feeds the
 * results back into that state. The equation comes from the domain object cache and must be
 * allowed by the session's subscription. For the run, the shared working data set switches to the
 * equation's unit system and percent composition display, and is switched back afterwards. The lot
 * overlay analysis, change flags and analysis display values are then refreshed, and the last
 * result decides success.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
	[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderExecuteEquation))]
	public class ProductionOrderExecuteEquation : BestmixSharedFunctionExecutor<ProductionOrder>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderExecuteEquation requires IProcisionSharedState");

			var sharedState = (ProductionOrderSharedState)args.PassThroughObject;
			var executeArg = args.Json.FromJson<ProductionOrderExecuteEquationArg>();
			Ensure.That(executeArg != null, "SharedFunction ProductionOrderExecuteEquation requires ProductionOrderExecuteEquationArg");
	
			var equation = await BusinessServices.DomainObjectCache.Cache<Equation>(executeArg.EquationId);
			Ensure.NotNull(equation, "SharedFunction ProductionOrderExecuteEquation requires equation");
	
			if (!BusinessServices.Context.Session.PermissionSet.IsPermittedBySubscription(equation))
			{
				return FunctionResponse.Fail(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute);
			}
			
			var productionOrderId = executeArg.ProductionOrderId;
			// An id of zero or below means there is no order to run against, so the call succeeds
			// without executing the equation.
			if (productionOrderId <= 0)
			{
				return FunctionResponse.Ok();	
			}
	
			var originalUnitSystemId = BusinessServices.WorkingDataSet.UnitSystemId;
			var originalCompositionDisplayTypeName = BusinessServices.WorkingDataSet.CompositionDisplayTypeName;
			// Switching is needed when the unit system differs from the equation's or the
			// composition display is not in percent. Otherwise the working data set is left
			// untouched.
			var hasDifferentWorkingDataSet = originalUnitSystemId != equation.UnitSystemId || originalCompositionDisplayTypeName != BestmixCompositionDisplayType.InPercent.Name;

			var mainProductionOrder = sharedState.ProductionOrdersById.GetValueForKey(productionOrderId);
			var mainProductionOrderTemplate = sharedState.ProductionOrderTemplatesById.GetValueForKey(mainProductionOrder.TemplateId);
			// The helper expects maps keyed by main order, so the single main order is keyed to
			// the orders included in its material tree.
			var includesByMainProductionOrderId = new Dictionary<int, List<ProductionOrder>> { [mainProductionOrder.Id] = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(mainProductionOrder, sharedState) };
			var lotsById = sharedState.LotsById;
			
			// Starts empty so that, if building or running the helper throws, the finally block
			// sees an empty list and the overlay step returns early.
			List<ProductionOrderEquationResultWrapper> equationResultsWrapper = new List<ProductionOrderEquationResultWrapper>();
			if (hasDifferentWorkingDataSet)
			{
				ApplyEquationWorkingDataSet(equation);
			}
			try
			{
				var helper = await ExecuteProcisionEquationHelper.BuildExecuteProcisionEquationHelper(BusinessServices, sharedState.NutrientsById);
				equationResultsWrapper = await helper.Execute([mainProductionOrder], includesByMainProductionOrderId, [mainProductionOrderTemplate], lotsById, equation, runsInEditor: false, simulation: false);
			}
			finally
			{
				// Restoring here keeps the shared working data set from staying in the equation's
				// settings when execution throws.
				if (hasDifferentWorkingDataSet)
				{
					ReinstateOriginalWorkingDataSet(originalUnitSystemId, originalCompositionDisplayTypeName);
				}
				

				ApplyLotOverlayAnalysisValuesFromEquation(mainProductionOrder, lotsById, equationResultsWrapper);

				SyncChangeManagement(sharedState, equationResultsWrapper?.FirstOrDefault());
				await RecalculateAnalysisDisplayValues(mainProductionOrder);
			}
			
			// Only the last wrapper's failure is reported, and an empty list counts as success.
			var wrapper = equationResultsWrapper.LastOrDefault();
			if (wrapper != null && wrapper.IsFailed)
			{
				return FunctionResponse.Fail(wrapper.FailureReason);
			}
			return FunctionResponse.Ok();
		}

		/// <summary>
		/// Rebuilds the order's lot overlay analysis from the first result. It includes each lot
		/// whose nutrients the equation changed, unless an optimization info with IgnoreLotAnalysis
		/// refers to that lot, and keeps only the changed nutrients' values. For example, lot 4
		/// with changed nutrients {10,12} and analysis values for 10, 11 and 12 gets an overlay of
		/// 10 and 12. With no results, the existing overlay is kept.
		/// </summary>
		private static void ApplyLotOverlayAnalysisValuesFromEquation(ProductionOrder mainProductionOrder, Dictionary<int, Lot> lotsById, List<ProductionOrderEquationResultWrapper> equationResultsWrapper)
		{
			if (equationResultsWrapper.Count == 0)
			{
				return;
			}
			
			mainProductionOrder.ProductionOrderLotOverlayAnalysis.Clear();
			var changedNutrientIdsByLotId = equationResultsWrapper.First().ChangedNutrientIdsByLotId;
			var changedLotIds = changedNutrientIdsByLotId.Keys.ToHashSet();
			var analyses = lotsById
				.Where(x => changedLotIds.Contains(x.Key))
				.Where(x => mainProductionOrder.ProductionOrderOptimizationInfos.Where(y => y.IgnoreLotAnalysis).All(y => y.Lot.Id != x.Key))
				.Select(x => new ProductionOrderLotOverlayAnalysis(x.Key, new AnalysisValueCollection(x.Value.Analysis.Where(y => changedNutrientIdsByLotId.GetValueForKey(x.Key).Contains(y.NutrientId)))));
			mainProductionOrder.ProductionOrderLotOverlayAnalysis.AddRange(analyses);
		}
		
		/// <summary>
		/// Raises the Analysis change flag in shared state only when the first result marked it,
		/// and never clears a flag.
		/// </summary>
		private static void SyncChangeManagement(ProductionOrderSharedState sharedState, ProductionOrderEquationResultWrapper? equationResultsWrapper)
		{
			if (equationResultsWrapper == null)
			{
				return;
			}

			if (equationResultsWrapper.ChangeManagement.Changes.IsDirty(ProductionOrderChanges.Analysis))
			{
				sharedState.ChangeManagement.Changes.MakeDirty(ProductionOrderChanges.Analysis);
			}
		}
		
		private void ApplyEquationWorkingDataSet(Equation equation)
		{
			BusinessServices.WorkingDataSet.UnitSystemId = equation.UnitSystemId;
			BusinessServices.WorkingDataSet.CompositionDisplayTypeName = BestmixCompositionDisplayType.InPercent.Name;
		}

		private void ReinstateOriginalWorkingDataSet(int? originalUnitSystemId, string? originalCompositionDisplayTypeName)
		{
			BusinessServices.WorkingDataSet.UnitSystemId = originalUnitSystemId;
			BusinessServices.WorkingDataSet.CompositionDisplayTypeName = originalCompositionDisplayTypeName;
		}

		/// <summary>
		/// Recomputes the order's analysis display values using its analysis base unit, after the
		/// working data set has been restored and the overlay rebuilt.
		/// </summary>
		private async Task RecalculateAnalysisDisplayValues(ProductionOrder productionOrder)
		{
			var calulcator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(productionOrder, BusinessServices, productionOrder.PerBaseForAnalysisUnit);
			calulcator.CalculateAnalysisDisplayValues();
		}
	}
}
