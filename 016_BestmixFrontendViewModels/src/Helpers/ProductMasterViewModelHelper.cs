/*
 * Builds the header form for a product master view model. It starts from the form the view model's
 * header form builder produces and gives keys to the Code, Description, ExtendedDescription and
 * Folder fields it fetches from it. It then appends lookup, text, numeric, checkbox, label and
 * enum fields bound to the ProductMaster entity. Several lists (articles, customers, statuses,
 * ingredient price lists, configurations) are awaited from the API client along the way, so
 * building one form costs several round trips. User edits flow back either through the view
 * model's ExecuteFunction calls or by writing entity properties directly. Application settings,
 * permissions, a feature flag and the template's intermediate screen settings decide which fields
 * are added or shown.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

// ReSharper disable once CheckNamespace
namespace Bestmix.Frontend.ViewModels.Helpers;

public static class ProductMasterViewModelHelper
{
    /// <summary>
    /// Callers supply the sites, animal types and price list filter that limit the lookups, and a
    /// callback run when a customer is picked. The two customer flags matter only together: with
    /// isCustomerSpecific false, isCustomerSelectedInFilter and customerFilter are ignored. Each
    /// field gets a key from ProductMasterFormFieldKey, and the key names are what the template
    /// settings dictionary below is looked up by.
    /// </summary>
    public static async Task<NorrorelFormContext<ProductMaster>> CreateFormContext<TViewModel>(TViewModel viewModel,
        ProductMasterTemplate template,
        Expression<Func<IEnumerable<ListSite>>> allowedSites, IEnumerable<ListAnimalType> allowedAnimalTypes,
        Expression<Func<INorrorelFilter>> priceListFilter, Func<ListCustomer, Task> customerChanged,
        NorrorelFilter<ListCustomer>? customerFilter = null, bool isCustomerSpecific = false,
        bool isCustomerSelectedInFilter = false)
        where TViewModel : ViewModelBase, IHasEntity<ProductMaster>, IHasEntityWithPermissionVersion
    {
        // The GetField calls that follow expect this header form to already hold the Code,
        // Description, ExtendedDescription and Folder fields.
        var formContext = await viewModel.HeaderFormContextBuilder.CreateHeaderForm(viewModel);

        formContext.GetField(x => x.Code).Key = FormFieldKeys.ProductMasterFormFieldKey.Code;

        // The cast is needed to reach OnFieldUserEdited, and it throws InvalidCastException if the
        // header form built this field with another value type.
        var description = (NorrorelFormField<MultiLanguageText?>)formContext.GetField(x => x.Description);
        description.Key = FormFieldKeys.ProductMasterFormFieldKey.Descr;
        // Each user edit sends the whole entity with UpdateWorkingCopy, not just the changed text.
        description.OnFieldUserEdited = _ => viewModel.ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, viewModel.Entity);
        
        var extendedDescription = (NorrorelFormField<MultiLanguageText?>)formContext.GetField(x => x.ExtendedDescription);
        extendedDescription.Key = FormFieldKeys.ProductMasterFormFieldKey.ExtDescr;
        extendedDescription.OnFieldUserEdited = _ => viewModel.ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, viewModel.Entity);

        // A new entity binds the Folder property itself, while an existing one binds only its
        // DisplayValue, though both use the same key.
        if (viewModel.IsNewlyCreatedEntity)
        {
            formContext.GetField(x => x.Folder).Key = FormFieldKeys.ProductMasterFormFieldKey.Folder;
        }
        else
        {
            formContext.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.ProductMasterFormFieldKey.Folder;
        }

        // These settings come from the static client context, and their UseArticles and
        // UseStatuses flags decide below whether the article and status lookups exist at all.
        var appSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
        if (appSettings.UseArticles)
        {
            // The list is fetched once, and the lambda below returns this captured result each
            // time instead of calling the API again.
            var allArticles = await viewModel.ApiClient.GetListObjects<ListArticle>();
            formContext.AddFieldForeignKeyLookup<ProductMaster, ListArticle>(viewModel, viewModel,
                    BestmixToken.Field_Article,
                    x => x.Article,
                    () => allArticles,
                    overridefunctionToExecute: NorrorelApiFunction.SetForeignKey)
                .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Article)
                .WithDisplayWidth(DisplayWidth.W600);
        }

        // This filter keeps out the site whose Id is -1 from the sites the caller allows.
        var siteFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqual, -1);
        formContext.AddFieldForeignKeyLookup<ProductMaster, ListSite>(viewModel, viewModel,
                BestmixToken.Field_Site, x => x.Site, allowedSites,
                () => siteFilter,
                overridefunctionToExecute: null,
                additionalOnSelectItemChanged: _ => viewModel.ExecuteFunction(
                    ApiFunction.SetDefaultBatchWeight,
                    viewModel.Entity,
                    new FunctionArgument()),
                synchronizeSingleSelectFromListWithLookupSelectedItem: false)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Site);

        if (isCustomerSpecific)
        {
            // With the customer already fixed by the filter, the field is a one-way, read-only
            // text showing the entity's customer.
            if (isCustomerSelectedInFilter)
            {
                formContext.AddFieldText(BestmixToken.Field_Customer,
                        x => x.Customer,
                        DisplayWidth.W300)
                    .WithIsReadOnly(true)
                    .WithIsOneWayBinding(true)
                    .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Customer);
            }
            else
            {
                var customers = await viewModel.ApiClient.GetListObjects<ListCustomer>();
                // Only customers for which the user holds Create permission on
                // ProductMaster.CustomerId, under the Customer permission version, stay in the
                // list.
                var filteredCustomers = viewModel.Permissions.FilterForGivenDomainTypeSecurityProperty(customers,
                    BestmixDomainType.ProductMaster,
                    nameof(ProductMaster.CustomerId), EntityPermission.Create,
                    new HashSet<string>
                    {
                        PermissionVersions.HasCustomerPermissionVersion.Customer.Name
                    });

                // The positional arguments after the filter pass SetForeignKey as the function to
                // run and customerChanged as the callback. Their order must match the framework
                // method's signature.
                formContext.AddFieldForeignKeyLookup(viewModel, viewModel,
                        BestmixToken.Field_Customer,
                        x => x.Customer,
                        filteredCustomers,
                        customerFilter,
                        NorrorelApiFunction.SetForeignKey,
                        customerChanged,
                        false, false, null, false, false, null, true)
                    .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Customer);
            }
        }

        formContext.AddFieldText(NorrorelTranslateToken.Field_Type,
                x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.W300)
            .WithIsReadOnly(true)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Type);

        formContext.AddFieldText(BestmixToken.Field_Template,
                x => x.ProductMasterTemplate,
                DisplayWidth.W300)
            .WithIsReadOnly(true)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Template)
            .WithIsOneWayBinding(true);

        formContext.AddFieldForeignKeyLookup(viewModel, viewModel,
                BestmixToken.Field_AnimalType,
                x => x.AnimalType, allowedAnimalTypes, new NorrorelFilter<ListAnimalType>(),
                NorrorelApiFunction.SetForeignKey)
            .WithIsReadOnly(!viewModel.IsNewlyCreatedEntity) // we do not want this editable after the product master has been created
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.AnimalType);

        if (appSettings.UseStatuses)
        {
            // The API filter returns only statuses the user may read. The filter below then keeps
            // those whose ForDomainTypeName contains the ProductMaster type name.
            var statuses = await viewModel.ApiClient.GetListObjects<ListStatus>(
                ApiFilter.ForField("HasReadPermission", true));

            var filteredStatuses= new NorrorelFilter<ListStatus>(x => x.ForDomainTypeName,
                NorrorelFilterOperator.Contains,
                BestmixDomainType.ProductMaster.Name); 
                
            formContext.AddFieldForeignKeyLookup<ProductMaster, ListStatus>(viewModel, viewModel,
                    BestmixToken.Field_Status,
                    x => x.Status, statuses, filteredStatuses)
                .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Status);
        }

        formContext.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.W600)
            .WithDisplayHeightInPixels(100)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Memo);

        // All price lists are fetched, and the caller's priceListFilter decides which of them the
        // lookup offers.
        var allIngredientPricelists = await viewModel.ApiClient.GetListObjects<ListIngredientPricelist>();
        formContext.AddFieldForeignKeyLookup<ProductMaster, ListIngredientPricelist>(viewModel, viewModel,
                BestmixToken.Field_Pricelist,
                x => x.IngredientPricelist,
                () => allIngredientPricelists,
                priceListFilter)
            .WithDisplayWidth(DisplayWidth.W600)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Pricelist);

        var wds = new WorkingDataSet(viewModel.ClientContext);
        // The unit is null when the working data set has no unit system, and that null is then
        // passed to FromText for both weight postfixes.
        var compositionUnit = wds.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

        // Each edit sends the entered number as a double argument to SetBatchWeight, rather than
        // only updating the bound VisualBatchWeight.
        var batchWeightField = formContext.AddFieldNumeric(BestmixToken.Field_BatchWeight,
                x => x.VisualBatchWeight, DisplayWidth.W150, visualBatchWeight => viewModel.ExecuteFunction(ApiFunction.SetBatchWeight,
                    viewModel.Entity, new FunctionArgument().WithDouble(visualBatchWeight)))
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.BatchWeight);

        batchWeightField.PostfixToken = NorrorelTranslateToken.FromText(compositionUnit);
        batchWeightField.NumberOfDecimals = 2;

        // Unlike batch weight, no change callback is passed here.
        formContext.AddFieldNumeric(BestmixToken.Field_Scrap, x => x.VisualScrap, DisplayWidth.W150)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.Scrap)
            .WithNumberOfDecimals(2)
            .WithPostfixToken(NorrorelTranslateToken.FromText("%"));

        // This field is read-only and shows VisualNetBatchWeight in the same unit and precision as
        // the batch weight.
        var netBatchWeight =
            formContext.AddFieldNumeric(BestmixToken.Field_NetBatchWeight, x => x.VisualNetBatchWeight,
                    DisplayWidth.W150)
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.ProductMasterFormFieldKey.NetBatchWeight);
        
        netBatchWeight.PostfixToken = NorrorelTranslateToken.FromText(compositionUnit);
        netBatchWeight.NumberOfDecimals = 2;

        formContext.AddFieldCheckBox(BestmixToken.Field_ActivateNewProduct,
                x => x.ActivateNewProduct)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.ActivateNewProduct);

        // The available-or-not settings come from the template's intermediate screen settings for
        // ProductMaster. They are keyed by field name in the next step, so a duplicate
        // FieldKeyName would make ToDictionary throw.
        var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormFieldKeys.ProductMasterFormFieldKey>(
            template.TemplateSettings
                .ProductMasterIntermediateScreenSettings,
            BestmixDomainType.ProductMaster,
            null);

        var settingsDictionary = templateSettings.ToDictionary(x => x.FieldKeyName);

        // The label shows if either use option is available. A missing key yields null and so
        // counts as false. For example, UsePrice available with no UseAnalysis entry gives true,
        // and neither entry gives false.
        var showUsePriceAndAnalysis =
            settingsDictionary.GetValueForKey(FormFieldKeys.ProductMasterFormFieldKey.UsePriceOption.Name)
                ?.IsAvailable == true ||
            settingsDictionary.GetValueForKey(FormFieldKeys.ProductMasterFormFieldKey.UseAnalysisOption.Name)?
                .IsAvailable == true;

        formContext.AddFieldLabel(BestmixToken.UILabel_WhenUsedAsSubProduct)
            .WithIsVisible(showUsePriceAndAnalysis);

        formContext.AddFieldEnumLookup<ProductMaster, BestmixProductMasterUseOption>(
                BestmixToken.Field_UsePrice,
                x => x.UsePriceOptionName,
                () => BestmixProductMasterUseOption.GetAll(),
                selectedOption => UsePriceOptionChanged(viewModel.Entity, selectedOption), DisplayWidth.W150)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.UsePriceOption)
            .WithIndentation(25);

        formContext.AddFieldEnumLookup<ProductMaster, BestmixProductMasterUseOption>(
                BestmixToken.Field_UseAnalysis,
                x => x.UseAnalysisOptionName,
                () => BestmixProductMasterUseOption.GetAll(),
                selectedOption => UseAnalysisOptionChanged(viewModel.Entity, selectedOption), DisplayWidth.W150)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.UseAnalysisOption)
            .WithIndentation(25);

        // The GHS classification checkbox is added only when the user's permissions include the
        // GHS feature.
        if (viewModel.Permissions.HasFeature(BestmixFeature.GHS))
        {
            formContext.AddFieldCheckBox(BestmixToken.Field_PerformGhsClassification,
                    x => x.PerformGhsClassification)
                .WithKey(FormFieldKeys.ProductMasterFormFieldKey.PerformGhsClassification);
        }

        // One list of readable, public PostProcessing configurations serves both the main recipe
        // and sub recipe lookups below.
        var configurations = await viewModel.ApiClient.GetListObjects<ListConfiguration>(
            new ApiFilter
            {
                { "HasReadPermission", "True" },
                { "IsPublic", "True" },
                { nameof(ListConfiguration.ConfigurationComposedTypeName), "PostProcessing" }
            });

        formContext.AddFieldForeignKeyLookup(viewModel, viewModel,
                BestmixToken.Field_WhenUsedAsMainRecipe,
                x => x.ProductMasterConfigurationMain, configurations)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.ProductMasterConfigurationMain);

        formContext.AddFieldForeignKeyLookup(viewModel, viewModel,
                BestmixToken.Field_WhenUsedAsSubRecipe,
                x => x.ProductMasterConfigurationSub, configurations)
            .WithKey(FormFieldKeys.ProductMasterFormFieldKey.ProductMasterConfigurationSub);

        return formContext;
    }
    
    /// <summary>
    /// It sets the option name on the entity synchronously and returns a completed task to fit the
    /// async callback shape. A null selection clears the name.
    /// </summary>
    private static Task UsePriceOptionChanged(ProductMaster entity, string? selectedOption)
    {
        entity.UsePriceOptionName = selectedOption;
        return Task.CompletedTask;
    }

    /// <summary>
    /// It mirrors UsePriceOptionChanged for the analysis option. It writes the name or null to the
    /// entity and completes at once.
    /// </summary>
    private static Task UseAnalysisOptionChanged(ProductMaster entity, string? selectedOption)
    {
        entity.UseAnalysisOptionName = selectedOption;
        return Task.CompletedTask;
    }
}
