/*
 * Adds ingredients to a production order as new added material constraints, skipping any
 * ingredient already present in either its material constraints or its added ones. Each new
 * constraint takes the requested default constraint type and is marked for use. The work is
 * synchronous, and the method returns an already completed OK task.
 */
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Core;
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
    [ExecutesSharedFunction("ProductionOrderAddIngredients")]
    public class ProductionOrderAddIngredients : BestmixSharedFunctionExecutor<ProductionOrder>
    {
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderAddIngredients requires ProductionOrderSharedState");

            var sharedstate = (ProductionOrderSharedState)args.PassThroughObject;
            var arg = args.Json.FromJson<ProductionOrderAddIngredientsArg>();

            Ensure.NotNull(arg, "ProductionOrderAddIngredients requires ProductionOrderAddIngredientsArg.");
            // Get the ids of ingredients already present in MaterialConstraints
            var existingIngredientIds = Entity.ProductionOrderMaterialConstraints.Union(Entity.ProductionOrderAddedMaterialConstraints)
                .Where(material => material.MaterialTypedId.IsIngredient()) // Filter for ingredients
                .Select(ingredient => ingredient.Id) // Extract their IDs
                .ToHashSet(); // Convert to HashSet for fast lookup

            // Find ingredient IDs that don't exist in MaterialConstraints
            var newIngredientIds = arg.IngredientIds.Where(id => !existingIngredientIds.Contains(id));

            // Create and add new ingredients
            foreach (var newIngredientId in newIngredientIds)
            {
                var newIngredient = new MaterialConstraint(
                    NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, newIngredientId),
                    false)
                {
                    ConstraintTypeName = arg.DefaultConstraintTypeName,
                    Use = true,
                };

                // New entries go only to ProductionOrderAddedMaterialConstraints, and
                // ProductionOrderMaterialConstraints is left as it was.
                Entity.ProductionOrderAddedMaterialConstraints.Add(newIngredient);
            }
            return FunctionResponse.OkTask();
        }
    }
}
