/*
 * Fills a generic form context with contract fields in a fixed order, awaiting API list loads and
 * a unit converter before adding the fields that need them. Lookup fields get their option lists
 * through the view model's API client, and the status lookup is added only when application
 * settings enable statuses. Quantity and price edits go to helper classes that share one unit
 * converter, the working data set and the contract entity read at the start. Template settings are
 * applied last, after every field has received its key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Contracts;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Configures a shared <see cref="NorrorelFormContext2{TViewModel}"/> for contract forms:
    /// ingredient, quantity, price, validity dates, status and memo fields.
    /// </summary>
    public static class ContractFormContextBuilder
    {
        /// <summary>
        /// Adds all contract-specific fields to the shared <paramref name="formContext"/> and loads
        /// the required dropdown lists via the API before building each lookup field.
        /// </summary>
        /// <param name="formContext">The shared form context to populate.</param>
        /// <param name="applicationSettings">Application-level settings; used to determine whether contract statuses are available.</param>
        /// <param name="wds">Working data set providing currency, weight units and price settings.</param>
        /// <param name="templateSettings">Optional list of field settings propagated from a contract template.</param>
        /// <param name="onPriceChanged">
        /// Optional callback invoked after the price has been set as a result of a price change.
        /// Allows the caller to refresh any summary view that displays pricing figures.
        /// </param>
        public static async Task AddContractFields<TViewModel>(
            this NorrorelFormContext2<TViewModel> formContext,
            ApplicationSettings              applicationSettings,
            WorkingDataSet                   wds,
            List<NorrorelFormTemplateSetting>   templateSettings,
            Action<double?>?                 onPriceChanged = null)
            where TViewModel : ViewModelBase, IHasEntity<Contract>
        {
            // The entity is read once here, and the ingredient reset, quantity and price lambdas
            // close over this reference, so they act on the object present when the form was
            // built.
            var contract = formContext.Entity.Entity;

            // This field is one-way and read-only, so it only shows the translated subtype and
            // never writes back to the entity.
            formContext.AddFieldText(BestmixToken.Field_ContractType, x => x.Entity.DomainSubType.TranslateToken.TokenTranslatedValue)
                .WithKey(FormFieldKeys.ContractFormFieldKey.ContractType)
                .WithIsOneWayBinding(true)
                .WithIsReadOnly(true);

            // Ingredient
            var ingredientList = await formContext.Entity.ApiClient.GetListObjects<ListIngredient>(ApiFilter.ForField(nameof(Ingredient.CustomerId), -1));
            // Besides the fetched list and site filters, the custom handler receives the event
            // aggregator, an action that clears the selection by setting IngredientId to 0, and a
            // getter for the current Ingredient.
            formContext.AddFieldForeignKeyLookup<TViewModel, Contract, ListIngredient>(
                    formContext.Entity,
                    BestmixToken.Field_Ingredient,
                    x => x.Entity.Ingredient,
                    ingredientList,
                    FilterHelper.GetIngredientSiteFilters<ListIngredient>())
                .WithDisplayWidth(DisplayWidth.Col600)
                .WithKey(FormFieldKeys.ContractFormFieldKey.Ingredient)
                .WithIsRequired(true)
                .WithCustomHandler(new SiteChangedHelper(
                    formContext.Entity.EventAggregator,
                    () => { contract.IngredientId = 0; },
                    () => contract.Ingredient));

            // Status (optional)
            if (applicationSettings.UseStatuses)
            {
                // Only statuses whose ForDomainTypeName matches the contract domain type are
                // requested.
                var statusList = await formContext.Entity.ApiClient.GetListObjects<ListStatus>(
                    ApiFilter.ForField(nameof(Status.ForDomainTypeName), BestmixDomainType.Contract.Name));
                // Options are sorted by Sequence before binding, and the chain ends by setting
                // HideLookupEditValueWhenNoPermission on the field's grid context rather than
                // returning the field.
                formContext.AddFieldForeignKeyLookup<TViewModel, Contract, ListStatus>(
                        formContext.Entity,
                        BestmixToken.Field_Status,
                        x => x.Entity.Status,
                        statusList.OrderBy(x => x.Sequence))
                    .WithKey(FormFieldKeys.ContractFormFieldKey.Status)
                    .GridContext.HideLookupEditValueWhenNoPermission = true;
            }

            // Validity dates
            formContext.AddFieldDate(BestmixToken.Field_ValidFrom, x => x.Entity.ValidFromLocal, DisplayWidth.Col150)
                .WithKey(FormFieldKeys.ContractFormFieldKey.ValidFrom);
            // Both date fields bind to the local-time properties of the entity.
            formContext.AddFieldDate(BestmixToken.Field_ValidTill, x => x.Entity.ValidTillLocal, DisplayWidth.Col150)
                .WithKey(FormFieldKeys.ContractFormFieldKey.ValidTill);

            // The template name is shown one-way and read-only, like the contract type.
            formContext.AddFieldText(BestmixToken.Field_Template, x => x.Entity.ContractTemplate)
                .WithKey(FormFieldKeys.ContractFormFieldKey.Template)
                .WithIsOneWayBinding(true)
                .WithIsReadOnly(true);

            // The converter must be awaited before the quantity and price fields are added,
            // because both edit callbacks capture this single instance.
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(new BestmixSharedBusinessServices(formContext.Entity.SharedBusinessServices));

            // Quantity: user-entered
            var quantityField = formContext.AddFieldNumeric(BestmixToken.Field_Quantity, x => x.Entity.VisualQuantity, DisplayWidth.Col150, false, x =>
                {
                    // Each entered value goes to the helper along with the converter, working data
                    // set and contract; the work is synchronous, so a completed task is returned.
                    ContractQuantityHelper.SetQuantity(unitConverter, wds, contract, x);
                    return Task.CompletedTask;
                });
            // The postfix comes from the consumption weight unit, and a null unit gives a null
            // token through the null-conditional access.
            quantityField
                .WithPostfixToken(wds.ConsumptionWeightUnit?.DescriptionOrNoDescription.AsToken())
                .WithKey(FormFieldKeys.ContractFormFieldKey.Quantity)
                .WithNumberOfDecimals(2);

            // Price: user-entered
            var priceSymbolToken =
                string.Concat(wds.Currency?.DescriptionOrNoDescription, " / ",
                              wds.PriceWeightUnit?.DescriptionOrNoDescription);
            // The setting is deserialized from JSON as an int; a missing key yields null and falls
            // back to 2, while a stored 4 gives four decimals.
            var priceDecimals = formContext.Entity.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
            // The postfix joins currency and price weight unit with " / "; string.Concat treats a
            // null part as empty, so a missing currency or unit leaves that side blank.
            formContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.Entity.VisualPrice, DisplayWidth.Col150, false, x =>
                {
                    ContractPriceHelper.SetPrice(unitConverter, wds, contract, x);
                    // The callback runs after SetPrice so a listener sees the updated contract; it
                    // receives the entered value x, not a converted one.
                    onPriceChanged?.Invoke(x);
                    return Task.CompletedTask;
                })
                .WithPostfixToken(priceSymbolToken.AsToken())
                .WithKey(FormFieldKeys.ContractFormFieldKey.Price)
                .WithNumberOfDecimals(priceDecimals);

            // Memo is a wide text field fixed at 100 pixels high.
            formContext.AddFieldText(BestmixToken.Field_Memo, x => x.Entity.Memo, DisplayWidth.Col600)
                .WithDisplayHeightInPixels(100)
                .WithKey(FormFieldKeys.ContractFormFieldKey.Memo);

            // Applying settings after all fields exist lets each setting match a keyed field,
            // including status when it was added.
            formContext.ApplyTemplateSettings(templateSettings);
        }
    }
}
