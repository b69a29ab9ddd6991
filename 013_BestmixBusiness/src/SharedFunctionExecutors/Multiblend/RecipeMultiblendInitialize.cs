/*
 * Prepares a loaded multiblend for use by running several steps on the entity in a fixed order. It
 * first fills missing nutrients and marks every formula as Loaded. It then rearranges parameter
 * values against the cached project template and, when a customer is set, applies that customer's
 * ingredient overlay descriptions to the materials. Minimum visual data is built last, after all
 * of these changes.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendInitialize), false)]
    public class RecipeMultiblendInitialize : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Nutrients are filled on the entity itself, before formulas are marked and before the
            // visualization step at the end.
            await ExecuteSharedFunction(
                SharedFunction.RecipeMultiblendFillMissingNutrients, Entity, null);
            Entity.Formulas.ForEach(x => x.OptimizationStatus = BestmixFormulaOptimizationStatus.Loaded);

            // update material parameter values using their template origins for multiblend
            // so that the user can change any value even for replenish cutoff
            var projectTemplate = await BusinessServices.DomainObjectCache.Cache<RecipeProjectTemplate>(Entity.ProjectTemplateId, false);
            // The entity and its template are each passed as a one-element collection.
            ArrangeParameterValuesByTemplateHelper
                .ArrangeParameterValuesByTemplate([Entity], [projectTemplate]);
            
            // Overlay descriptions are looked up only when there are materials and the customer id
            // is not -1.
            if (Entity.Materials.Any() && Entity.CustomerId != -1)
            {
                var overlaysHelper = new OverlaysHelper(BusinessServices);
                await overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(Entity.CustomerId, Entity.Materials);
            }

            // initialize visual nutrients, materials, formulas, constraints, ...
            await ExecuteSharedFunction(
                SharedFunction.RecipeMultiblendVisualizeMinimumData, Entity, null);
            return FunctionResponse.Ok();
        }
    }
}
