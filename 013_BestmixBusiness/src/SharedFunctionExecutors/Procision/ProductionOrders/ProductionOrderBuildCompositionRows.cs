/*
 * Builds the lot and material composition rows for one production order, using client-only shared
 * state. The order is placed inside the material tree of a main production order. Execute collects
 * the included orders and the materials they link to, then computes dynamic nutrient values for
 * lots. It next builds lot composition rows, constrained by a material constraint helper for the
 * main level. It then resolves an optional external reference constraint and builds the material
 * composition rows, and returns both collections in one result.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderBuildCompositionRows), false)]
public sealed class ProductionOrderBuildCompositionRows : BestmixSharedFunctionExecutor<ProductionOrder>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderBuildCompositionRows requires IProcisionSharedState");
		IProcisionSharedState sharedState = (IProcisionSharedState)(object)args.PassThroughObject;

		// The integer argument names the main production order whose tree this order belongs to.
		// When it is absent, the entity is treated as its own main order.
		int mainProductionOrderId = args.Int ?? Entity.Id;
		Product product = sharedState.ProductsById[Entity.ProductId];
		Dictionary<int, Lot> lotsById = sharedState.LotsById;

		MaterialTree materialTree =
			sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[mainProductionOrderId];
		List<ProductionOrder> includedProductionOrders = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrders(materialTree, Entity, sharedState);
		// The entity is appended to its included orders before their own material ids are
		// collected, and the HashSet drops duplicate ids shared between orders.
		HashSet<NorrorelTypedId> materialIds = [.. includedProductionOrders.Append(Entity).SelectMany(ProductionOrderInitializationHelper.GetOwnMaterialTypedIds)];
		Dictionary<NorrorelTypedId, IMaterial> linkedMaterialsByTypedId = ProductionOrderInitializationHelper.GetMaterialsByTypedId(materialIds, sharedState.ProcisionFormulaCache.IngredientsById, sharedState.ProductsById, sharedState.ProductionOrdersById);

		UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
		UnitConverterComposition unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
		ProductionOrderCompositionHelper compositionHelper = new(unitConverter, unitCompositionConverter);

		// This runs before the lot composition rows are built, which read lots from the same
		// shared state.
		await ProductionOrderCompositionHelper.CalculateLotsDynamicNutrientValues(BusinessServices, Entity, sharedState);
		
		// Constraints come from the main order, not the entity, so a nested order is checked
		// against its main level.
		ProductionOrderMaterialConstraintHelper productionOrderMaterialConstraintHelper = compositionHelper.CreateMaterialConstraintHelperForMainLevel(sharedState.ProductionOrdersById[mainProductionOrderId], sharedState.ProductionOrdersRelatedData);
		ProductionOrderLotCompositionRowCollection materiaLotCompositionRows = ProductionOrderCompositionHelper.BuildLotComposition(
			Permissions,
			Entity.ProductionOrderLotComposition,
			Entity.ProductionOrderLotConstraints,
			Entity.ProductionOrderOptimizationInfos,
			lotsById,
			productionOrderMaterialConstraintHelper,
			product.VisualAddedCost,
			Entity.IsApproved);

		ApplicationSettings applicationSettings = BusinessServices.ApplicationSettings;
		ExternalConstraint? externalReferenceConstraint = null;
		// A value of 0 means no reference external constraint is configured.
		int referenceExternalConstraintId = applicationSettings.ReferenceExternalConstraintId ?? 0;
		// The reference constraint is resolved only if the user may add ingredients or if some
		// existing or added material constraint has type AmountExternalSum. Otherwise it stays
		// null.
		if ((Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_AddIngredients)) ||
			Entity.ProductionOrderMaterialConstraints.Union(Entity.ProductionOrderAddedMaterialConstraints).Any(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name))
		{
			// With no configured id, an empty ExternalConstraint is used so the composition
			// builder still receives an object.
			externalReferenceConstraint = referenceExternalConstraintId == 0
				? new ExternalConstraint()
				: sharedState.ExternalConstraintsById.GetValueForKey(referenceExternalConstraintId);
		}

		ProductionOrderMaterialCompositionRowCollection materialCompositionRows = compositionHelper.BuildMaterialComposition(
			Entity,
			includedProductionOrders,
			mainProductionOrderId,
			sharedState,
			applicationSettings.ProcisionReferenceNutrientId.GetValueOrDefault(),
			referenceExternalConstraintId,
			externalReferenceConstraint,
			linkedMaterialsByTypedId
		);


		return FunctionResponse.Ok(new ProductionOrderBuildCompositionRowsResult(materiaLotCompositionRows, materialCompositionRows));
	}
}
