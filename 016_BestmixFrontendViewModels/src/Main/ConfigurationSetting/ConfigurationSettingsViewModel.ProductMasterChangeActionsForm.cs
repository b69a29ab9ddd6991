/*
 * Builds the actions-settings form for a configuration entity as pairs of fields: a check box
 * bound to a `Settings.DoChange…` flag, followed by an indented default-value field that is
 * visible only while that flag is true. The lookup fields get their item lists from `ApiClient`,
 * narrowed either by a permission helper or by a `NorrorelFilter` handed to the lookup. The
 * default-value fields write their choice back through `SetSettingsForeignKey`, a dedicated
 * handler, or an inline callback that also sets `IsDirty`. Once every field is added, the context
 * is bound to `Entity` and published as `ActionsSettingsFormContext`.
 */
#nullable enable

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq.Expressions;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;

using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;

using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;

using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Domain.DomainObjects.Configuration>
{
    /// <summary>
    /// Awaits the list calls one after another, so the form is published only after every lookup
    /// list has loaded. The `WithDynamicIsVisible` lambdas read `Entity.Settings` each time they
    /// are evaluated rather than capturing the flag now. That lets a check box edit show or hide
    /// its paired field without rebuilding the form.
    /// </summary>
    public async Task SetFormFields()
    {
        // Create form context with validity handler
        var actionsSettingsFormContext = new NorrorelFormContext<Domain.DomainObjects.Configuration>(this);

        // ==================== GROUP: Change Template ====================
        actionsSettingsFormContext.AddFieldCheckBox(
            BestmixToken.Field_Template,
            x => x.Settings.DoChangeTemplate,
            OnDoChangeEdited).TriggersOnPropertyChanged = true;
  
        // The result is cast to `IList<T>`, so a return value that does not implement that
        // interface throws `InvalidCastException` here.
        var changeDefaultTemplates = (IList<ListProductMasterTemplate>)await ApiClient.GetListObjects<ListProductMasterTemplate>();
        // Templates are pre-filtered and the variable is replaced, so the lookup only ever sees
        // templates the user may set on a product master's `TemplateId` with Update permission.
        // The status, pricelist and configuration lookups below keep their full lists and pass a
        // filter instead.
        changeDefaultTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(changeDefaultTemplates, Domain.DomainTypes.BestmixDomainType.ProductMaster, "TemplateId", EntityPermission.Update);
        // The selected template is written back through `SetSettingsForeignKey` with the id
        // property name `ChangeProductMasterTemplateId`. The indentation of 25 nests this field
        // under its check box.
        actionsSettingsFormContext.AddFieldForeignKeyLookup<Domain.DomainObjects.Configuration, ListProductMasterTemplate>(
            null, this,
            label: BestmixToken.Field_DefaultValue,
            foreignKeyObjectProperty: x => x.Settings.ChangeProductMasterTemplate,
            lookupItemList: changeDefaultTemplates,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ChangeProductMasterTemplateId")).WithIndentation(25)
                                                                        .WithDynamicIsVisible(() => Entity.Settings.DoChangeTemplate);


        // ==================== GROUP: Change Status ====================
        actionsSettingsFormContext.AddFieldCheckBox(BestmixToken.Field_Status,
            x => x.Settings.DoChangeStatus,
            OnDoChangeStatus).TriggersOnPropertyChanged = true;

        // The full status list is fetched here, and the narrowing is left to the filter passed to
        // the lookup.
        var allStatus = (IList<ListStatus>)await ApiClient.GetListObjects<ListStatus>();
        // Keeps only statuses that both carry read permission and belong to the product master
        // domain type, matched by its `Name`. A status for another domain type is excluded even
        // when it is readable.
        var changeOverallStatusFilter = new NorrorelFilter<ListStatus>(
                    NorrorelBooleanOperator.And,
                    new NorrorelFilter<ListStatus>(x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true),
                    new NorrorelFilter<ListStatus>(x => x.ForDomainTypeName, NorrorelFilterOperator.IsEqualTo, BestmixDomainType.ProductMaster.Name));

        // Unlike the other foreign-key lookups, the status selection goes to
        // `OnStatusValueChanged` instead of `SetSettingsForeignKey`.
        actionsSettingsFormContext.AddFieldForeignKeyLookup<Domain.DomainObjects.Configuration, ListStatus>(
            null, this,
            label: BestmixToken.Field_DefaultValue,
            foreignKeyObjectProperty: x => x.Settings.ChangeStatus,
            lookupItemList: allStatus,
            filter: changeOverallStatusFilter,
            additionalOnSelectItemChanged: OnStatusValueChanged).WithIndentation(25)
                                                 .WithDynamicIsVisible(() => Entity.Settings.DoChangeStatus);


        // ==================== GROUP: Change Ingredient Pricelist ====================
        actionsSettingsFormContext.AddFieldCheckBox(
            BestmixToken.Field_IngredientPricelist,
            x => x.Settings.DoChangeIngredientPriceList,
            OnDoChangeChangeIngredientPriceListEdited).TriggersOnPropertyChanged = true;

        // Price lists are loaded unfiltered, and the read-permission filter below is applied by
        // the lookup.
        var changeIngredientPricelist = (IList<ListIngredientPricelist>)await ApiClient.GetListObjects<ListIngredientPricelist>();
        // The `And` operator wraps a single condition here, so only `HasReadPermission == true`
        // decides which price lists appear.
        var changeIngredientPricelistFilter = new NorrorelFilter<ListIngredientPricelist>(
                    NorrorelBooleanOperator.And,
                    new NorrorelFilter<ListIngredientPricelist>(x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true)
                    );

        // The selected price list is stored through `SetSettingsForeignKey` under
        // `ChangeIngredientPriceListId`.
        actionsSettingsFormContext.AddFieldForeignKeyLookup<Domain.DomainObjects.Configuration, ListIngredientPricelist>(
            null, this,
            label: BestmixToken.Field_DefaultValue,
            foreignKeyObjectProperty: x => x.Settings.ChangeIngredientPriceList,
            lookupItemList: changeIngredientPricelist,
            filter: changeIngredientPricelistFilter,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ChangeIngredientPriceListId")).WithIndentation(25)
                                                                                         .WithDynamicIsVisible(() => Entity.Settings.DoChangeIngredientPriceList);



        // ==================== GROUP: Change Batch Weight ====================
        actionsSettingsFormContext.AddFieldCheckBox(BestmixToken.Field_BatchWeight,
            x => x.Settings.DoChangeBatchWeight,
            OnDoChangeBatchWeightEdited).TriggersOnPropertyChanged = true;

        // The null-conditional makes `weightUnit` null when `UnitSystem` is null. It is then used
        // as the postfix text of the batch weight field.
        var weightUnit = _wds.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;
        var priceUnit = _wds.Currency.DescriptionOrNoDescription;
        var priceWeightUnit = _wds.UserSettingsPriceWeightUnit.DescriptionOrNoDescription;

        // Batch weight is indented 50, deeper than the foreign-key lookups at 25, and is shown
        // with 2 decimals, for example 1250.5 displays as 1250.50.
        actionsSettingsFormContext.AddFieldNumeric(
            BestmixToken.Field_DefaultValue,
            x => x.Settings.BatchWeight,
            DisplayWidth.Auto,
            onFieldUserEdited: (value) =>
            {
                // This handler never writes the number itself; the field is bound to
                // `Settings.BatchWeight` through the expression, and the callback only marks the
                // view model as changed.
                this.IsDirty = true;
                // Nothing is awaited, so an already completed task satisfies the asynchronous
                // callback signature.
                return Task.CompletedTask;
            }).WithIndentation(50)
              .WithNumberOfDecimals(2)
              .WithPostfixToken(NorrorelTranslateToken.FromText(weightUnit))
              .WithDynamicIsVisible(() => Entity.Settings.DoChangeBatchWeight);


        // ==================== GROUP: Activate New Product ====================
        actionsSettingsFormContext.AddFieldCheckBox(
            BestmixToken.Field_ActivateNewProduct,
            x => x.Settings.DoChangeActivateNewProduct);



        // ==================== GROUP: Use Historical Recalculated Price ====================
        actionsSettingsFormContext.AddFieldCheckBox(
            BestmixToken.Field_UseHistoricalRecalculatedPrice,
            x => x.Settings.DoChangeUseHistoricalRecalculatedPrice,
            OnDoChangeUseHistoricalRecalculatedPrice).TriggersOnPropertyChanged = true;

        // The options are supplied as a lambda, so `BestmixProductMasterUseOption.GetAll()` runs
        // whenever the lookup asks for them. `WithIsRequired` demands a value for this field.
        actionsSettingsFormContext.AddFieldEnumLookup(
            BestmixToken.Field_DefaultValue,
            x => x.Settings.UseHistoricalRecalculatedPrice,
            () => BestmixProductMasterUseOption.GetAll(),
            (value) =>
            {
                // Sets the dirty flag before storing the value, so the form counts as changed even
                // when the same option is picked again.
                IsDirty = true;
                // The callback assigns the chosen option explicitly into `Entity.Settings`, next
                // to the binding expression given above.
                Entity.Settings.UseHistoricalRecalculatedPrice = value;
                return Task.CompletedTask;
            },
            DisplayWidth.Auto).WithIsRequired().WithIndentation(50)
                             .WithDynamicIsVisible(() => Entity.Settings.DoChangeUseHistoricalRecalculatedPrice);



        // ==================== GROUP: Use Historical Recalculated Analysis ====================
        actionsSettingsFormContext.AddFieldCheckBox(
            BestmixToken.Field_UseHistoricalRecalculatedAnalysis,
            x => x.Settings.DoChangeUseHistoricalRecalculatedAnalysis,
            OnDoChangeUseHistoricalRecalculatedAnalysis).TriggersOnPropertyChanged = true;


        // Same setup as the price option above, but bound to `UseHistoricalRecalculatedAnalysis`
        // and shown only while its own check box is ticked.
        actionsSettingsFormContext.AddFieldEnumLookup(
            BestmixToken.Field_DefaultValue,
            x => x.Settings.UseHistoricalRecalculatedAnalysis,
            () => BestmixProductMasterUseOption.GetAll(),
            (value) =>
            {
                // Marks the form dirty on every selection, just as the price option callback does.
                IsDirty = true;
                // Stores the chosen option directly in
                // `Entity.Settings.UseHistoricalRecalculatedAnalysis`.
                Entity.Settings.UseHistoricalRecalculatedAnalysis = value;
                return Task.CompletedTask;
            },
            DisplayWidth.Auto).WithIsRequired().WithIndentation(50)
                             .WithDynamicIsVisible(() => Entity.Settings.DoChangeUseHistoricalRecalculatedAnalysis);


        // ==================== GROUP: Perform GHS Classification ====================
        actionsSettingsFormContext.AddFieldCheckBox(
            BestmixToken.Field_PerformGhsClassification,
            x => x.Settings.DoChangePerformGHSClassification);




        // ==================== GROUP: Change PPConfiguraiton Main Recipe ====================
        actionsSettingsFormContext.AddFieldCheckBox(
            BestmixToken.UiLabel_PPConfigurationMainRecipe,
            x => x.Settings.DoChangePPConfigurationMainRecipe,
            OnDoChangeChangePPConfigurationMainRecipeEdited).TriggersOnPropertyChanged = true;

        // Fetched once and shared by both the main recipe and the sub recipe lookups.
        var changePPConfigurationMainRecipes = (IList<ListConfiguration>)await ApiClient.GetListObjects<ListConfiguration>();
        // A configuration qualifies only if all three conditions hold: it is readable, it is
        // public, and its composed type name equals `PostProcessing`'s `Name`.
        var changePPConfigurationMainRecipeFilter = new NorrorelFilter<ListConfiguration>(
                    NorrorelBooleanOperator.And,
                    new NorrorelFilter<ListConfiguration>(x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true),
                    new NorrorelFilter<ListConfiguration>(x => x.IsPublic, NorrorelFilterOperator.IsEqualTo, true),
                    new NorrorelFilter<ListConfiguration>(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.IsEqualTo, BestmixConfigurationComposedType.PostProcessing.Name)
                    );

        // The main recipe choice is stored through `SetSettingsForeignKey` under
        // `PostProcessingConfigurationMainRecipeId`.
        actionsSettingsFormContext.AddFieldForeignKeyLookup<Domain.DomainObjects.Configuration, ListConfiguration>(
            null, this,
            label: BestmixToken.Field_DefaultValue,
            foreignKeyObjectProperty: x => x.Settings.PostProcessingConfigurationMainRecipe,
            lookupItemList: changePPConfigurationMainRecipes,
            filter: changePPConfigurationMainRecipeFilter,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "PostProcessingConfigurationMainRecipeId")).WithIndentation(25)
                                                                                         .WithDynamicIsVisible(() => Entity.Settings.DoChangePPConfigurationMainRecipe);




        // ==================== GROUP: Change PPConfiguraiton Sub Recipe ====================
        actionsSettingsFormContext.AddFieldCheckBox(
            BestmixToken.UiLabel_PPConfigurationSubRecipe,
            x => x.Settings.DoChangePPConfigurationSubRecipe,
            OnDoChangeChangePPConfigurationSubRecipeEdited).TriggersOnPropertyChanged = true;

        // Reuses the main recipe's list and filter, so both lookups offer exactly the same
        // configurations. Only the bound property and the id name passed to
        // `SetSettingsForeignKey` differ.
        actionsSettingsFormContext.AddFieldForeignKeyLookup<Domain.DomainObjects.Configuration, ListConfiguration>(
            null, this,
            label: BestmixToken.Field_DefaultValue,
            foreignKeyObjectProperty: x => x.Settings.PostProcessingConfigurationSubRecipe,
            lookupItemList: changePPConfigurationMainRecipes,
            filter: changePPConfigurationMainRecipeFilter,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "PostProcessingConfigurationSubRecipeId")).WithIndentation(25)
                                                                                         .WithDynamicIsVisible(() => Entity.Settings.DoChangePPConfigurationSubRecipe);



        // Assign form context to view model property
        actionsSettingsFormContext.Entity = Entity;
        // The context is bound to `Entity` on the line before and assigned last, so the property
        // is only set once every field has been added.
        this.ActionsSettingsFormContext = actionsSettingsFormContext;
    }
}
