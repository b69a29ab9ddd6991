/*
 * Adds the customer header fields to a form context, choosing editability from the form origin,
 * the user's function permissions and an optional read-only expression. One async method queries
 * the API client step by step for users, currency units, weight units and readable sites. It then
 * attaches each result as lookup options to a foreign-key field. The calls are awaited one after
 * another, so every query finishes before the method returns.
 */
using System.Linq.Expressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums.Customer;
using Jaldatia.Shared;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Helpers.Customer;

public static class CustomerViewModelContextBuilder
{
    /// <summary>
    /// When unitFieldsAreReadOnly is null, the currency and price-weight-unit fields get no dynamic
    /// read-only rule.
    /// </summary>
    public static async Task ExtendCustomerHeaderFormContext(
        IHasEntity iHasEntity,
        ViewModelBase vmb,
        NorrorelFormContext<Domain.DomainObjects.Customer> formContext,
        CustomerFormOrigin formOrigin,
        Expression<Func<bool>>? unitFieldsAreReadOnly = null)
    {
        // HasFlag makes the template field appear only when the origin lacks the CopyToNew bit,
        // even if other flags are combined with it.
        if (!formOrigin.HasFlag(CustomerFormOrigin.CopyToNew))
        {
            formContext
                .AddFieldText(FormFieldKeys.CustomerFormFieldKey.Template, x => x.CustomerTemplate, DisplayWidth.Px300)
                .WithIsOneWayBinding(true)
                .WithIsReadOnly(true);
        }

        // Without Customer_ManageResponsible, the responsible user shows as one-way, read-only
        // display text, and no user list is fetched.
        if (!vmb.Permissions.HasFunctionPermission(BestmixFunctionPermission.Customer_ManageResponsible))
        {
            formContext
                .AddFieldText(FormFieldKeys.CustomerFormFieldKey.Responsible, x => x.Responsible.DisplayValue,
                    DisplayWidth.Px300)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true);
        }
        else
        {
            var fullResponsibleList = await vmb.ApiClient.GetListObjects<ListUser>(null, false);
            var responsibleUserFilter = UserHelper.GetDefaultUserFilter();
            // Users are narrowed by the security rule on ResponsibleId: Create is checked for a
            // newly created customer and Update otherwise, so the offered users can differ between
            // the two cases.
            var filteredUsers = vmb.Permissions.FilterForGivenDomainTypeSecurityProperty(fullResponsibleList,
                BestmixDomainType.Customer, "ResponsibleId",
                iHasEntity.IsNewlyCreatedEntity ? EntityPermission.Create : EntityPermission.Update);

            // The editable lookup is required and saves through SetCustomerResponsible.
            formContext
                .AddFieldForeignKeyLookup(iHasEntity, vmb, FormFieldKeys.CustomerFormFieldKey.Responsible,
                    x => x.Responsible, filteredUsers, responsibleUserFilter,
                    ApiFunction.SetCustomerResponsible)
                .WithIsReadOnly(false)
                .WithIsRequired(true);
        }

        // Recognition number stays editable here and is capped at 60 characters.
        formContext
            .AddFieldText(FormFieldKeys.CustomerFormFieldKey.RecognitionNr, x => x.RecognitionNumber,
                DisplayWidth.Px300)
            .WithMaxLength(60);

        // Units are fetched by DomainSubTypeName, so currency and weight fields each offer only
        // their own unit type.
        var currencyUnits = await vmb.ApiClient.GetListObjects<ListUnit>(
            ApiFilter.ForField("DomainSubTypeName", BestmixUnitType.CurrencyUnit.Name));

        var weightUnits = await vmb.ApiClient.GetListObjects<ListUnit>(ApiFilter.ForField(
                "DomainSubTypeName", BestmixUnitType.WeightUnit.Name));

        // Both branches add the same two fields with the same info dialogs; only this branch binds
        // read-only state to the caller's expression.
        if (unitFieldsAreReadOnly != null)
        {
            formContext
                .AddFieldForeignKeyLookup(iHasEntity, vmb, FormFieldKeys.CustomerFormFieldKey.Currency,
                    x => x.Currency, currencyUnits)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                    .CreateDialogCommand(BestmixImage.Customer,
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Currency),
                        BestmixToken.Field_CurrencyForUserSettings, vmb))
                .WithDynamicIsReadOnly(unitFieldsAreReadOnly);

            formContext
                .AddFieldForeignKeyLookup(iHasEntity, vmb, FormFieldKeys.CustomerFormFieldKey.PriceWeightUnit,
                    x => x.PriceWeightUnit, weightUnits)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                    .CreateDialogCommand(BestmixImage.Customer,
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_PriceWeightUnit),
                        BestmixToken.Field_PriceWeightUnitForUserSettings, vmb))
                .WithDynamicIsReadOnly(unitFieldsAreReadOnly);
        }
        else
        {
            formContext
                .AddFieldForeignKeyLookup(iHasEntity, vmb, FormFieldKeys.CustomerFormFieldKey.Currency,
                    x => x.Currency, currencyUnits)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                    .CreateDialogCommand(BestmixImage.Customer,
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Currency),
                        BestmixToken.Field_CurrencyForUserSettings, vmb));

            formContext
                .AddFieldForeignKeyLookup(iHasEntity, vmb, FormFieldKeys.CustomerFormFieldKey.PriceWeightUnit,
                    x => x.PriceWeightUnit, weightUnits)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                    .CreateDialogCommand(BestmixImage.Customer,
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_PriceWeightUnit),
                        BestmixToken.Field_PriceWeightUnitForUserSettings, vmb));
        }

        // Only sites the user may read are requested, and any site with Id -1 is then removed from
        // the options.
        var siteForOverlays = (await vmb.ApiClient.GetListObjects<ListSite>(
            new ApiFilter { { "HasReadPermission", "True" } })).Where(x => x.Id != -1);

        // The info dialog for this field uses its own explanation token rather than a
        // user-settings token.
        formContext
            .AddFieldForeignKeyLookup(iHasEntity, vmb, FormFieldKeys.CustomerFormFieldKey.SiteForOverlayValues,
                x => x.SiteForOverlayValues, siteForOverlays)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                .CreateDialogCommand(BestmixImage.Customer,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_SiteForOverlayValues),
                    BestmixToken.Field_InfoCustomerSiteForOverlayValues, vmb));
    }
}
