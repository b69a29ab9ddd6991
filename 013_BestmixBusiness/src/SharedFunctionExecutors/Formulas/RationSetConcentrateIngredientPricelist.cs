/*
 * Sets a ration's concentrate ingredient pricelist key from the integer argument. The pricelist is
 * then applied to the concentrate and prices are recalculated after the change. For rations
 * formulated as concentrate, the concentrate sub-recipe's active product master is then reapplied.
 * Whatever happens in the later steps, the response returned is the one from setting the key.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.SharedFunctions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("RationSetConcentrateIngredientPricelist", false)]
    public class RationSetConcentrateIngredientPricelist : BestmixSharedFunctionExecutor<Ration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            int? id = args.Int;
            // A missing Bool counts as false, so the financial equation runs only when the caller
            // asks for it.
            bool executeFinancialEquation = args.Bool ?? false;

            FunctionResponse result = await SetForeignKey(x => x.FormulaConcentrateIngredientPricelistId, id);

            FormulaHelper formulaHelper = new FormulaHelper(BusinessServices);
            formulaHelper.SetIngredientPricelistForConcentrate(Entity);

            FormulaCalculatePricesHelper formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices, null, null);
            await formulaCalculatePricesHelper.AfterPriceChange(Entity, executeFinancialEquation);

            // The extra shared function runs only when the first sub-recipe flagged as concentrate
            // has an active product master id. Without one, the ration keeps its current product
            // master.
            if (Entity != null && Entity.FormulateAsConcentrate)
            {
                var concentrateRecipe = Entity.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
                if (concentrateRecipe != null && concentrateRecipe.ActiveProductProductMasterId != null)
                {
                    await ExecuteSharedFunction(SharedFunction.FormulaSetActiveProductProductMaster, Entity, new FunctionArgument().WithInt(concentrateRecipe.ActiveProductProductMasterId));
                }
            } 

            return result;
        }
    }
}
