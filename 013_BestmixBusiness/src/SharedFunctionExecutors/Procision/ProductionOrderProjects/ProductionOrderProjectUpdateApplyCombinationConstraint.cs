/*
 * Turns the combination constraint on or off for selected production orders of a project and
 * mirrors the choice in client-side shared state. The guards require a client context because the
 * shared state arrives as a pass-through object that is not serialized. The boolean flag and the
 * list of order ids come from the argument.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
	[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectUpdateApplyCombinationConstraint))]
	public class ProductionOrderProjectUpdateApplyCombinationConstraint : BestmixSharedFunctionExecutor<ProductionOrderProject>
	{
		public override Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectUpdateApplyCombinationConstraint requires ProductionOrderProjectSharedState");
			Ensure.NotNull(args.Bool, "");

			var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
			var productionOrderConstraints = sharedState.ProductionOrderIdsWithIgnoredCombinationConstraints;
			var isConstraintApplied = args.Bool.Value;
			var productionOrderIdsToUpdate = args.IntListNonNullable.ToHashSet();
			// The join sets the flag only on project orders whose id is listed. Ids with no
			// matching order are skipped here but still enter or leave the ignored set below. For
			// example, ids [3,3,7] collapse to {3,7}, and with orders 3 and 5 only order 3
			// changes.
			Entity.ProductionOrders
				.Join(productionOrderIdsToUpdate, x => x.Id, y => y, (x, _) => x)
				.ForEach(x => x.ApplyCombinationConstraint = isConstraintApplied);
			
			// Applying the constraint removes the ids from the ignored set, and lifting it adds
			// them.
			if (isConstraintApplied)
			{
				productionOrderConstraints.ExceptWith(productionOrderIdsToUpdate);
			}
			else 
			{
				productionOrderConstraints.AddRange(productionOrderIdsToUpdate);
			}

			return FunctionResponse.OkTask();
		}
	}
}
