/*
 * Saves the changed and removed ingredient prices of a formula for its site through the
 * SaveIngredientPrices API function. On success it clears the change tracking, so the same edits
 * are not sent again.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSaveIngredientPrices")]
public class FormulaSaveIngredientPrices : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Only prices flagged HasChanges are sent, together with the list of removed prices.
        var pricesToSave = Entity.Prices.Where(x => x.HasChanges).ToList();
        var removedPricesToSave = Entity.RemovedPrices;

        var result = await ExecuteFunction(ApiFunction.SaveIngredientPrices, new SetIngredientPricesArg(Entity.SiteId, pricesToSave, removedPricesToSave));
        // Change flags and removals are cleared only when the save result is a success.
        if (!result.Success)
            return result;
        Entity.Prices.Where(x => x.HasChanges).ForEach(x => x.HasChanges = false);
        Entity.RemovedPrices.Clear();
        // The formula-level prices dirty flag is cleared together with the per-price flags, which
        // keeps the formula's change management in line with the saved state.
        Entity.ChangeManagement.FormulaChanges.ClearDirty(Domain.Enums.SingleFormulaChanges.FormulaPrices);
        return result;
    }
}
