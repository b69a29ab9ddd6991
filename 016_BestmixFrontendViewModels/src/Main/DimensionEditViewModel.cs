/*
 * Adds dimension-specific fields to the header form. It adds three constraint and parameter
 * checkboxes, then lookups for forecast, stock and contract stock lists. The price list lookups
 * are added only when ShowPrices is set. Every lookup offers only items whose CustomerId is -1.
 * Finally, every form field that has a grid context hides its lookup edit value when permission is
 * missing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main;

public class DimensionEditViewModel : EditViewModelBase<Dimension>
{
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Dimension> formContext)
    {
        formContext.LabelWidth = 300;
        formContext.AddFieldCheckBox(
            Domain.TranslateTokens.BestmixToken.UiLabel_UseDimensionCompositionConstraints,
            x => x.UseDimensionCompositionConstraints);
        formContext.AddFieldCheckBox(Domain.TranslateTokens.BestmixToken.UiLabel_UseDimensionAnalysisConstraints,
            x => x.UseDimensionAnalysisConstraints);
        formContext.AddFieldCheckBox(Domain.TranslateTokens.BestmixToken.UiLabel_UseDimensionParameters,
            x => x.UseDimensionParameters);

        // Stays null when ShowPrices is false. The three price list lookups that read it are
        // created only under ShowPrices.
        IEnumerable<ListIngredientPricelist> allIngredientPricelists = null;

        if (ShowPrices)
        {
            // Fetched once and shared by the pricelist, stock pricelist and contract stock
            // pricelist lookups.
            var allPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();

            allIngredientPricelists = GetGeneralCustomerItems(allPricelists);

            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Pricelist,
                    x => x.Pricelist,
                    () => allIngredientPricelists)
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Large);
        }

        var allForecastlists = GetGeneralCustomerItems(await ApiClient.GetListObjects<ListForecastList>());

        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ForecastList,
                x => x.Forecast,
                () => allForecastlists)
            .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Large);

        // One fetch serves both the stock list and the contract stock list lookups.
        var allStocklists = GetGeneralCustomerItems(await ApiClient.GetListObjects<ListStocklist>());

        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_StockList,
                x => x.Stocklist,
                () => allStocklists)
            .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Large);

        if (ShowPrices)
        {
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_StockPricelist,
                    x => x.StockPricelist,
                    () => allIngredientPricelists)
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Large);
        }

        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ContractStockList,
                x => x.ContractStocklist,
                () => allStocklists)
            .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Large);

        if (ShowPrices)
        {
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ContractStockPricelist,
                    x => x.ContractStockPricelist,
                    () => allIngredientPricelists)
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Large);
        }

        // This applies only to fields already in FormFields at this point, including those added
        // above. Fields without a grid context are skipped.
        formContext.FormFields
            .Where(formField => formField.GridContext != null).ForEach(field =>
            { field.GridContext.HideLookupEditValueWhenNoPermission = true; });
    }

    /// <summary>
    /// Where is deferred, so each time a lookup enumerates the result, the already fetched list is
    /// filtered again. Items whose CustomerId is anything other than -1 are dropped.
    /// </summary>
    private IEnumerable<T> GetGeneralCustomerItems<T>(IEnumerable<T> allItems)
        where T : IHasCustomer => allItems.Where(x => x.CustomerId == -1);
}
