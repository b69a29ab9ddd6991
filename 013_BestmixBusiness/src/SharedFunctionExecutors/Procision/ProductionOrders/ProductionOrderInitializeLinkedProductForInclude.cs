using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
	/// <summary>
	/// Puts the product linked to an included production order into the shared state with its visual
	/// amounts and analysis, so the include's edit dialog can be built from that state.
	/// </summary>
	[ExecutesSharedFunction("ProductionOrderInitializeLinkedProductForInclude")]
	public class ProductionOrderInitializeLinkedProductForInclude : BestmixSharedFunctionExecutor<ProductionOrder>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderInitializeLinkedProductForInclude requires IProcisionSharedState");

			IProcisionSharedState sharedState = (IProcisionSharedState)args.PassThroughObject!;
			ProductionOrderInitializeLinkedProductForIncludeArg functionArgs = args.Json.FromJson<ProductionOrderInitializeLinkedProductForIncludeArg>()!;
			Ensure.That(functionArgs != null, "SharedFunction ProductionOrderInitializeLinkedProductForInclude requires ProductionOrderInitializeLinkedProductForIncludeArg");

			ProductionOrder includeProductionOrder = sharedState.ProductionOrdersById[functionArgs.ProductionOrderId];

			// An include added after the main order was opened has no product in the state yet.
			if (!sharedState.ProductsById.TryGetValue(includeProductionOrder.ProductId, out Product? linkedProduct))
			{
				linkedProduct = await BusinessServices.DomainObjectCache.Cache<Product>(includeProductionOrder.ProductId, true);
				sharedState.ProductsById.TryAdd(linkedProduct.Id, linkedProduct);
			}

			FormulaHelper formulaHelper = new(BusinessServices);
			await new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper).CalculateVisualAmountsFormulaAndSubRecipes(linkedProduct);

			AnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(linkedProduct, BusinessServices);
			analysisCalculator.CalculateAnalysisDisplayValues();

			// The include shows its analysis on the same basis as its linked product.
			includeProductionOrder.DryMatterValue = linkedProduct.DryMatterValue;
			includeProductionOrder.ReferenceNutrientId = linkedProduct.ReferenceNutrientId;
			includeProductionOrder.ReferenceNutrientValue = linkedProduct.ReferenceNutrientValue;

			return FunctionResponse.Ok();
		}
	}
}
