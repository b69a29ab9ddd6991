/*
 * Copy-wizard page for a recipe pricelist. When copying to a new pricelist it adds a currency
 * lookup to the header form, and the chosen currency is sent to the API as the target entity's
 * unit foreign key.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.RecipePricelists;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeRecipePricelistFieldsViewModel : ChangeEntityFieldsViewModel<RecipePricelist>
{
    public ChangeRecipePricelistFieldsViewModel(CopyContext<RecipePricelist> copyContext)
        : base(copyContext)
    {
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<RecipePricelist> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        // Only CopyToNew gets the currency field; every other copy method keeps the base header
        // unchanged.
        if (CopyContext.CopyMethod == CopyMethod.CopyToNew)
        {
            // Currencies are units filtered by the currency subtype name; they are loaded once
            // here and handed to the lookup through the closure.
            var filter = new ApiFilter { { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name } };
            var currencies = await ApiClient.GetListObjects<ListUnit>(filter);
            // Hiding the clear button and rejecting null input means the user can pick a different
            // currency but cannot unset it.
            formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Currency, x => x.Unit, () => currencies, null, null, SetCurrency)
                .WithHideClear(true)
                .WithAllowNullInput(false);
        }
    }

    private Task SetCurrency(ListUnit currency)
    {
        // Sets the target's "UnitId" foreign key to the selected unit's Id through the generic
        // SetForeignKey API function.
        return ExecuteFunction(NorrorelApiFunction.SetForeignKey, CopyContext.TargetEntity, new FunctionArgument().WithString("UnitId").WithInt(currency.Id));
    }
}
