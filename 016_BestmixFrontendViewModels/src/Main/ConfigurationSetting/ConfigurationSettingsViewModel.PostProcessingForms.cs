/*
 * Builds the three form contexts that edit a Configuration's post-processing settings: the report
 * configuration choice, how result ingredients are saved (template, analysis, prices, sites), and
 * how product prices and versions are handled. Each builder awaits list data from ApiClient, adds
 * fields bound to properties of Entity.Settings, attaches Entity and only then publishes the
 * finished context to its property. Foreign-key choices are written back either through
 * SetSettingsForeignKey with an explicit key name or through
 * ApiFunction.SetConfigurationSettingsBlobForeignKey. The ingredient builder also calls
 * OnDoSavePriceChanged once, so the price fields start in step with the saved checkbox value.
 */
using System.Threading.Tasks;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Core;
using System.Linq;
using Norrorel.Framework.Enums;

#pragma warning disable

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        private async Task CreateAndSetPostProcessingReportConfigurationSettingsFormContext()
        {
            // The three conditions are joined with AND, so a configuration is offered only if its
            // configuration type is ItemReport, its domain type is ReportDefinition and its third
            // domain type is Product.
            var configurationFilter = new NorrorelFilter<ListConfiguration>();
            configurationFilter.AddFilterField(NorrorelBooleanOperator.AND,
                x => x.ConfigurationTypeName, NorrorelFilterOperator.EQUALS,
                BestmixConfigurationType.ItemReport.Name,
                NorrorelFilterFieldParenthesisMode.None);
            configurationFilter.AddFilterField(NorrorelBooleanOperator.AND,
                x => x.DomainTypeName, NorrorelFilterOperator.EQUALS,
                BestmixDomainType.ReportDefinition.Name,
                NorrorelFilterFieldParenthesisMode.None);
            configurationFilter.AddFilterField(NorrorelBooleanOperator.AND,
                x => x.DomainType3Name, NorrorelFilterOperator.EQUALS,
                BestmixDomainType.Product.Name,
                NorrorelFilterFieldParenthesisMode.None);

            // The full list is fetched without the filter above; the filter is handed to the
            // lookup on the next statement, which applies it to this list.
            var configurationList = await ApiClient.GetListObjects<ListConfiguration>();
            
            var formContext = new NorrorelFormContext<Configuration>(this);
            // Choosing an item writes its key through SetSettingsForeignKey under the name
            // "ReportConfigurationId".
            formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ReportConfiguration, x => x.Settings.ReportConfiguration,
                configurationList, configurationFilter, additionalOnSelectItemChanged: async o => 
                    await SetSettingsForeignKey(o, "ReportConfigurationId"));
            
            formContext.Entity = Entity;
            PostProcessingReportConfigurationSettingsFormContext = formContext;
        }

        private async Task CreateAndSetPostProcessingIngredientSettingsFormContext()
        {
            var formContext = new NorrorelFormContext<Configuration>(this);
            formContext.AddFieldLabel(BestmixToken.Button_New_Ingredient);
            
            var templateList = await ApiClient.GetListObjects<ListIngredientTemplate>();
            // The template, analysis site and price site lookups all store their choice through
            // the SetConfigurationSettingsBlobForeignKey API function instead of a named key.
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Template, x => x.Settings.SaveAsIngredientTemplate,
                    templateList, null, ApiFunction.SetConfigurationSettingsBlobForeignKey)
                .WithIndentation(25);

            // One list of save modes feeds both the analysis mode lookup and the price mode
            // lookup.
            var saveModes = BestmixIngredientSaveAs.GetAll();
            formContext.AddFieldLabel(BestmixToken.Field_Analysis);
            formContext.AddFieldEnumLookup(BestmixToken.Field_SaveIngredientAnalysis,
                    x => x.Settings.PostProcessingAnalysisModeName,
                    () => saveModes, SetAnalysisMode, DisplayWidth.Auto)
                .WithIndentation(25);

            // The read-permission filter is sent with the request, and the site with Id -1 is then
            // removed on the client.
            var siteFilter = new ApiFilter { { "HasReadPermission", "True" } };
            var siteList = (await ApiClient.GetListObjects<ListSite>(siteFilter))
                           .Where(site => site.Id != -1)
                           .ToList();
            // The fetched sites are narrowed to those allowed for the IngredientSiteOverlay domain
            // type through each site's SiteId.
            var filteredSites = Permissions.FilterForGivenDomainTypeSecurityProperty(siteList, 
                BestmixDomainType.IngredientSiteOverlay, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId));
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Site, x => x.Settings.PostProcessingAnalysisSite,
                    filteredSites, null, ApiFunction.SetConfigurationSettingsBlobForeignKey, 
                    synchronizeSingleSelectFromListWithLookupSelectedItem: false)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => PostProcessingAnalysisSiteVisible);

            // The save-price checkbox and price mode lookup are added only when ShowPrices is
            // true. The price site lookup below is added in either case, and its visibility is
            // governed by PostProcessingPriceSiteVisible.
            if (ShowPrices)
            {
                formContext.AddFieldLabel(BestmixToken.UiLabel_Prices);
                formContext.AddFieldCheckBox(BestmixToken.UiLabel_SavePrice,
                        x => x.Settings.PostProcessingSavePrice, OnDoSavePriceChanged)
                    .WithIndentation(25);
            
                formContext.AddFieldEnumLookup(BestmixToken.Field_SaveIngredientPrice,
                        x => x.Settings.PostProcessingPriceModeName,
                        saveModes, SetPriceMode, DisplayWidth.Auto)
                    .WithIndentation(25)
                    .WithDynamicIsEnabled(() => PriceModeIsEnabled);
            }
            
            // The same fetched site list is filtered again, this time for
            // IngredientPricelistSiteOverlay, so the price site lookup may offer a different set
            // of sites than the analysis site lookup.
            filteredSites = Permissions.FilterForGivenDomainTypeSecurityProperty(siteList, 
                BestmixDomainType.IngredientPricelistSiteOverlay, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId));
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Site, x => x.Settings.PostProcessingPriceSite,
                    filteredSites, null, ApiFunction.SetConfigurationSettingsBlobForeignKey, 
                    synchronizeSingleSelectFromListWithLookupSelectedItem: false)
                .WithIndentation(25)
                .WithDynamicIsEnabled(() => PriceModeIsEnabled)
                .WithDynamicIsVisible(() => PostProcessingPriceSiteVisible);

            // The checkbox handler is run once by hand so that state it derives matches the stored
            // value before the form is shown. When Settings is null, the value false is used.
            await OnDoSavePriceChanged(Entity.Settings?.PostProcessingSavePrice ?? false);
            
            // Entity is attached only after every field has been added, and the property is set
            // last, so the property only ever holds a context that is fully built.
            formContext.Entity = Entity;
            PostProcessingIngredientSettingsFormContext = formContext;
        }

        private async Task CreateAndSetPostProcessingProductSettingsFormContext()
        {
            var formContext = new NorrorelFormContext<Configuration>(this);
            formContext.AddFieldLabel(BestmixToken.UiLabel_SaveProductPrice);
            var pricelistList = await ApiClient.GetListObjects<ListRecipePricelist>();

            // Only pricelists the user may update pass this filter.
            var pricelistFilter = new NorrorelFilter<ListRecipePricelist>(NorrorelBooleanOperator.AND,
                new NorrorelFilter<ListRecipePricelist>(x => x.HasUpdatePermission, NorrorelFilterOperator.EQUALS, true)
            );
            
            // A selected pricelist is written through SetSettingsForeignKey under
            // "PostProcessingRecipePricelistId".
            formContext.AddFieldForeignKeyLookup(null, this,
                BestmixToken.Field_RecipePricelist, x => x.Settings.PostProcessingRecipePricelist, pricelistList, pricelistFilter,
                additionalOnSelectItemChanged: async o => 
                    await SetSettingsForeignKey(o, "PostProcessingRecipePricelistId"))
                .WithIndentation(25);
            
            // The three checkboxes bind straight to boolean settings and have no change handlers.
            formContext.AddFieldCheckBox(BestmixToken.Field_ApplySettingsForAllProducts, 
                x => x.Settings.PostProcessingApplySettingsForAllProducts);
            formContext.AddFieldCheckBox(BestmixToken.UiLabel_AddRecipeLinks, 
                x => x.Settings.PostProcessingAddRecipeLinks);
            formContext.AddFieldCheckBox(BestmixToken.UiLabel_SetValidTillDateForPreviousProductVersion, 
                x => x.Settings.SetValidTillDateForPreviousProductVersion);
            
            formContext.Entity = Entity;
            PostProcessingProductSettingsFormContext = formContext;
        }
    }
}
