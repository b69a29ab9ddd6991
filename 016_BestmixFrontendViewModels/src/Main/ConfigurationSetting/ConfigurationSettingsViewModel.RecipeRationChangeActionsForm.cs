/*
 * Builds the form for a configuration's change actions on recipes or rations, where each
 * changeable property gets a checkbox that sets its Settings.DoChange flag and usually an indented
 * field, 25 units in, for the value to apply. Lookup lists come from ApiClient and are mostly
 * narrowed by create permission for the entity's domain type. Which sections appear depends on the
 * domain type, enabled features, app settings and function permissions; any domain type other than
 * Recipe or Ration throws partway through. Fields are added in order, and
 * ActionsSettingsFormContext is only replaced at the end, once the entity has been attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;
using JsonSerializerSettings = Newtonsoft.Json.JsonSerializerSettings;
using ListCustomer = Bestmix.Domain.ListObjects.ListCustomer;
using ListIngredient = Bestmix.Domain.ListObjects.ListIngredient;
using BestmixToken = Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        public async Task Create()
        {
            var formContext = new NorrorelFormContext<Configuration>(this);

            var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
            // Keeps only the animal types the user may use for AnimalTypeId when creating entities
            // of the configuration's domain type.
            animalTypes = Permissions.FilterForGivenDomainTypeSecurityProperty<ListAnimalType>(animalTypes, Entity.DomainType, "AnimalTypeId", EntityPermission.Create);

            // The checkbox is set to trigger on property changed, and the indented value field's
            // visibility is a lambda over the same DoChangeAnimalType flag, so the field is tied
            // to the checkbox's current value.
            formContext.AddFieldCheckBox(BestmixToken.Field_AnimalType, x => x.Settings.DoChangeAnimalType, OnDoChangeAnimalTypeEdited).TriggersOnPropertyChanged = true;
            formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeAnimalType, animalTypes, null, null, o => SetSettingsForeignKey(o, "ChangeAnimalTypeId")).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeAnimalType);

            if (Entity?.DomainTypeName == BestmixDomainType.Recipe.Name)
            {
                // The update-products option is only made visible when the UseProducts feature is
                // on. Its read-only state comes from ChangeAnimalTypeUpdateProductsIsReadOnly,
                // which the next step initialises.
                formContext.AddFieldCheckBox(BestmixToken.UiLabel_UpdateProducts, x => x.Settings.ChangeAnimalTypeUpdateProducts, FlagIsDirty).WithIsVisible(Permissions.HasFeature(BestmixFeature.UseProducts) && Entity.DomainTypeName == BestmixDomainType.Recipe.Name).WithIndentation(25).WithDynamicIsReadOnly(() => ChangeAnimalTypeUpdateProductsIsReadOnly).WithDynamicIsVisible(() => Entity.Settings.DoChangeAnimalType);
            }

            // Sets the starting read-only state from the stored flag; a null Settings counts as
            // false. For example, DoChangeAnimalType false gives read-only true, so products
            // cannot be marked for update until animal type changing is ticked.
            ChangeAnimalTypeUpdateProductsIsReadOnly = !(Entity.Settings?.DoChangeAnimalType ?? false);

            // The site section, including its read-only flag for update-products, is only built
            // when the ManageSites feature is enabled.
            if (Permissions.HasFeature(BestmixFeature.ManageSites))
            {
                var sites = await ApiClient.GetListObjects<ListSite>();
                sites = Permissions.FilterForGivenDomainTypeSecurityProperty<ListSite>(sites, Entity.DomainType, "SiteId", EntityPermission.Create);

                formContext.AddFieldCheckBox(BestmixToken.Field_Site, x => x.Settings.DoChangeSite, OnDoChangeSiteEdited).TriggersOnPropertyChanged = true;
                // Besides the permission filtering above, this lookup gets a filter of Id greater
                // than -1, so a site with Id -1 or lower is not offered.
                formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeSite, sites, new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1), null, o => SetSettingsForeignKey(o, "ChangeSiteId")).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeSite);
                if (Entity?.DomainTypeName == BestmixDomainType.Recipe.Name)
                {
                    formContext.AddFieldCheckBox(BestmixToken.UiLabel_UpdateProducts, x => x.Settings.ChangeSiteUpdateProducts, FlagIsDirty).WithIsVisible(Permissions.HasFeature(BestmixFeature.UseProducts) && Entity.DomainTypeName == BestmixDomainType.Recipe.Name).WithIndentation(25).WithDynamicIsReadOnly(() => ChangeSiteUpdateProductsIsReadOnly).WithDynamicIsVisible(() => Entity.Settings.DoChangeSite);
                }
                // Same derivation as for animal type: a site flag that is false or absent makes
                // the update-products field read-only.
                ChangeSiteUpdateProductsIsReadOnly = !(Entity.Settings?.DoChangeSite ?? false);
            }

            // The ration status section requires the UseStatuses app setting. Statuses are fetched
            // with a read-permission filter and narrowed to ration statuses, with no
            // create-permission filtering, unlike the recipe branch below.
            if (Entity.DomainType.Name == BestmixDomainType.Ration.Name && _appSettings.UseStatuses)
            {
                var rationStatusesTask = await ApiClient.GetListObjects<ListStatus>(new ApiFilter { { "HasReadPermission", "True" } });
                var statuses = rationStatusesTask.Where(status => status.ForDomainTypeName == BestmixDomainType.Ration.Name).ToList();

                formContext.AddFieldCheckBox(BestmixToken.Field_Status, x => x.Settings.DoChangeStatus, OnDoChangeStatus).TriggersOnPropertyChanged = true;
                // Unlike the recipe status lookup, this one passes
                // synchronizeSingleSelectFromListWithLookupSelectedItem as false.
                formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeStatus, statuses, null, null, OnStatusValueChanged, synchronizeSingleSelectFromListWithLookupSelectedItem: false).WithDynamicIsVisible(() => Entity.Settings.DoChangeStatus).WithIndentation(25);
            }

            // The template checkbox is added for every domain type, before the type check; which
            // template list the lookup uses is chosen in the branches below.
            formContext.AddFieldCheckBox(BestmixToken.Field_Template, x => x.Settings.DoChangeTemplate, OnDoChangeEdited).TriggersOnPropertyChanged = true;
            // The domain type picks the branch: Recipe, Ration, or an exception for anything else.
            if (Entity.DomainType.Name == BestmixDomainType.Recipe.Name)
            {
                var recipeTemplates = await ApiClient.GetListObjects<ListRecipeTemplate>();
                recipeTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty<ListRecipeTemplate>(recipeTemplates, BestmixDomainType.Recipe, "TemplateId", EntityPermission.Create);
                formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeRecipeTemplate, recipeTemplates, null, null, o => SetSettingsForeignKey(o, "ChangeRecipeTemplateId")).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeTemplate);
                if (_appSettings.UseRecipeStatuses)
                {
                    // Binds the same DoChangeStatus and ChangeStatus as the ration status section;
                    // at most one of the two runs for a given entity, since that one requires
                    // Ration and this one Recipe.
                    formContext.AddFieldCheckBox(BestmixToken.Field_Status, x => x.Settings.DoChangeStatus, OnDoChangeStatus).TriggersOnPropertyChanged = true;

                    var rationStatusesTask = await ApiClient.GetListObjects<ListStatus>(new ApiFilter { { "HasReadPermission", "True" } });
                    var statuses = rationStatusesTask.Where(status => status.ForDomainTypeName == BestmixDomainType.Recipe.Name).ToList();
                    // Recipe statuses are narrowed twice: first to those for the Recipe domain
                    // type, then to those the user may assign as StatusId when creating recipes.
                    statuses = Permissions.FilterForGivenDomainTypeSecurityProperty<ListStatus>(statuses, BestmixDomainType.Recipe, "StatusId", EntityPermission.Create);

                    formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeStatus, statuses, null, null, OnStatusValueChanged)
                        .WithIndentation(25)
                        .WithDynamicIsVisible(() => Entity.Settings.DoChangeStatus);
                }
                if (_appSettings.UseRecipeVersions)
                {
                    // Default version has only a checkbox, with no value field beneath it.
                    formContext.AddFieldCheckBox(BestmixToken.Field_DefaultVersion, x => x.Settings.DoChangeDefaultVersion, FlagIsDirty).TriggersOnPropertyChanged = true;
                }
            }
            else if (Entity.DomainType.Name == BestmixDomainType.Ration.Name)
            {
                var rationTemplates = await ApiClient.GetListObjects<ListRationTemplate>();
                rationTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty<ListRationTemplate>(rationTemplates, BestmixDomainType.Ration, "TemplateId", EntityPermission.Create);
                formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeRationTemplate, rationTemplates, null, null, o => SetSettingsForeignKey(o, "ChangeRationTemplateId")).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeTemplate);
            }
            else
            {
                // Thrown after several fields have already been added to the local form context.
                // Because the assignment to ActionsSettingsFormContext happens only at the end,
                // the partial form is discarded and the previous context stays.
                throw new NorrorelException(NorrorelExceptionCode.Enums, $"Domain type {Entity.DomainType.Name} not supported.");
            }

            // The price list section is shown only when ShowPrices is true; for rations it also
            // adds a concentrate price list.
            if (ShowPrices)
            {

                formContext.AddFieldCheckBox(BestmixToken.Field_Pricelist, x => x.Settings.DoChangeIngredientPriceList, OnDoChangeChangeIngredientPriceListEdited).TriggersOnPropertyChanged = true;
                var pricelistsTask = await ApiClient.GetListObjects<ListIngredientPricelist>(new ApiFilter { { "HasReadPermission", "True" } });
                // The selected objects are read as IHasCustomer, and their customer ids decide
                // which price lists are offered.
                var selections = Entity.Selections.ObjectCollection1.ListObjects as IEnumerable<IHasCustomer>;

                // The selections are reduced to distinct customer ids. For example, selections
                // with customers 5, 5 and 7 give [5, 7], and then -1 is appended.
                var listCustomerIds = selections
                    .Select(x => x.CustomerId)
                    .Distinct()
                    .ToList();
                listCustomerIds.Add(-1);
                // A price list is kept if its customer is -1 or matches one of the collected ids.
                // With ids [5, 7, -1], price lists for customer 7 and for -1 stay, and one for
                // customer 9 is dropped.
                var pricelists = pricelistsTask.Where(pricelist => pricelist.CustomerId == -1 || listCustomerIds.Any(customerId => customerId == pricelist.CustomerId)).ToList();

                formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeIngredientPriceList, pricelists, null, null, o => SetSettingsForeignKey(o, "ChangeIngredientPriceListId")).WithDisplayWidth(DisplayWidth.W600).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeIngredientPriceList);

                if (Entity.DomainType.Name == BestmixDomainType.Ration.Name)
                {
                    // Rations get a second default for concentrates, drawn from the same filtered
                    // price list collection and shown under the same checkbox.
                    formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValueConcentrate, x => x.Settings.ChangeIngredientPriceListConcentrate, pricelists, null, null, o => SetSettingsForeignKey(o, "ChangeIngredientPriceListConcentrateId")).WithDisplayWidth(DisplayWidth.W600).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeIngredientPriceList);
                }
            }

            // The remaining sections apply only to recipes: batch weight, reference nutrient,
            // evaporation, costs, blocked state, composition and multiblend type.
            if (Entity.DomainType.Name == BestmixDomainType.Recipe.Name)
            {
                // Builds the unit texts used as field postfixes. If UnitSystem is null, priceUnit
                // is null and becomes the batch weight postfix token.
                var priceUnit = _wds.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;
                var currency = _wds.Currency.DescriptionOrNoDescription;
                var weightUnit = _wds.UserSettingsPriceWeightUnit.DescriptionOrNoDescription;

                formContext.AddFieldCheckBox(BestmixToken.Field_BatchWeight, x => x.Settings.DoChangeBatchWeight, OnDoChangeBatchWeightEdited).TriggersOnPropertyChanged = true;
                // Numeric value fields in this method only set IsDirty in their callbacks; the
                // value itself goes into Settings through the bound expression.
                formContext.AddFieldNumeric(BestmixToken.Field_DefaultValue, x => x.Settings.BatchWeight, DisplayWidth.W150, _ => {
                        IsDirty = true;
                        return Task.CompletedTask;
                    }).WithIndentation(25).
                    WithNumberOfDecimals(2)
                    .WithDynamicIsVisible(() => Entity.Settings.DoChangeBatchWeight)
                    .WithPostfixToken(priceUnit.AsToken());

                formContext.AddFieldCheckBox(BestmixToken.Field_ReferenceNutrient, x => x.Settings.DoChangeReferenceNutrient, OnDoChangeReferenceNutrientEdited).TriggersOnPropertyChanged = true;
                var nutrientsTask = await ApiClient.GetListObjects<ListNutrient>();
                // Reference nutrients are not narrowed in advance. Instead the lookup receives an
                // And filter that requires both HasReadPermission and CanBeReferenceNutrient.
                var nutrientFilters = new NorrorelFilter<ListNutrient>(NorrorelBooleanOperator.And, new NorrorelFilter<ListNutrient>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true), new NorrorelFilter<ListNutrient>(x => x.CanBeReferenceNutrient, NorrorelFilterOperator.Equal, true));
                formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultReferenceNutrient, x => x.Settings.ReferenceNutrient, nutrientsTask.ToList(), nutrientFilters, null, OnReferenceNutrientChanged).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeReferenceNutrient);

                // This field is kept in _referenceNutrientValueField and keyed as
                // ReferenceNutrient. Its read-only state follows
                // Settings.ReferenceNutrientValueReadOnly. Its unit postfix is read once, from the
                // reference nutrient chosen at build time, and is null-safe when none is set.
                _referenceNutrientValueField = formContext.AddFieldNumeric(BestmixToken.Field_DefaultReferenceNutrientValue, x => x.Settings.ReferenceNutrientValue, DisplayWidth.W150, _ => {
                        IsDirty = true;
                        return Task.CompletedTask;
                    })

                    .WithIndentation(25).
                    WithNumberOfDecimals(2).
                    WithKey(FormulaFormFieldKey.ReferenceNutrient).
                    WithDynamicIsVisible(() => Entity.Settings.DoChangeReferenceNutrient).WithDynamicIsReadOnly(() => Entity.Settings.ReferenceNutrientValueReadOnly)
                        .WithPostfixToken(Entity.Settings.ReferenceNutrient?.UnitDescriptionOrNoDescription.AsToken());

                formContext.AddFieldCheckBox(BestmixToken.Field_Evaporation, x => x.Settings.DoChangeEvaporationMethod, OnDoChangeEvaporationEdited).TriggersOnPropertyChanged = true;
                var evaporationMethods = BestmixFormulaEvaporationMethod.GetAllForDropdown();
                // Both evaporation method options come from GetAllForDropdown. A change goes to
                // OnEvaporationMethodChanged.
                formContext.AddFieldEnumLookup(BestmixToken.Field_DefaultValue, x => x.Settings.EvaporationMethod, evaporationMethods, OnEvaporationMethodChanged, DisplayWidth.W300).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeEvaporationMethod);
                // The percentage and "till" fields are shown according to ShowEvaporation and
                // ShowEvaporationTill, not the DoChangeEvaporationMethod flag directly.
                formContext.AddFieldNumeric(BestmixToken.Field_DefaultValuePercentEvaporation, x => x.Settings.EvaporationPercent, DisplayWidth.W150, _ => {
                        IsDirty = true;
                        return Task.CompletedTask;
                    })
                    .WithIndentation(25)
                    .WithNumberOfDecimals(2)
                    .WithDynamicIsVisible(() => ShowEvaporation)
                    .WithPostfixToken(BestmixToken.Field_Percentage);
                formContext.AddFieldNumeric(BestmixToken.Field_DefaultValueEvaporationTill, x => x.Settings.EvaporationTill, DisplayWidth.W150, _ => {
                        IsDirty = true;
                        return Task.CompletedTask;
                    })
                .WithIndentation(25)
                .WithNumberOfDecimals(2)
                .WithDynamicIsVisible(() => ShowEvaporationTill)
                .WithPostfixToken(BestmixToken.Field_PercentageDM);
                // Sets the starting visibility of the two evaporation value fields from the stored
                // method. Method Evaporation shows the percent field and hides the till field;
                // method EvaporationTill does the reverse; any other value hides both.
                ShowEvaporation = Entity.Settings.EvaporationMethod == BestmixFormulaEvaporationMethod.Evaporation.Name;
                ShowEvaporationTill = Entity.Settings.EvaporationMethod == BestmixFormulaEvaporationMethod.EvaporationTill.Name;
                // Production cost, margin and added cost additionally need ShowPrices. Their
                // postfix is the currency description, a slash and the price weight unit
                // description.
                if (ShowPrices)
                {
                    formContext.AddFieldCheckBox(BestmixToken.Field_ProductionCost, x => x.Settings.DoChangeProductionCost, OnDoChangeProductionCostEdited).TriggersOnPropertyChanged = true;
                    formContext.AddFieldNumeric(BestmixToken.Field_DefaultValue, x => x.Settings.ProductionCost, DisplayWidth.W150, _ => {
                            IsDirty = true;
                            return Task.CompletedTask;
                        }).WithIndentation(25).
                        WithNumberOfDecimals(2).
                        WithDynamicIsVisible(() => Entity.Settings.DoChangeProductionCost)
                        .WithPostfixToken($"{currency}/{weightUnit}".AsToken());
                    formContext.AddFieldCheckBox(BestmixToken.Field_Margin, x => x.Settings.DoChangeMargin, OnDoChangeMarginEdited).TriggersOnPropertyChanged = true;
                    formContext.AddFieldNumeric(BestmixToken.Field_DefaultValue, x => x.Settings.Margin, DisplayWidth.W150, _ => {
                            IsDirty = true;
                            return Task.CompletedTask;
                        }).WithIndentation(25).
                        WithNumberOfDecimals(2).
                        WithDynamicIsVisible(() => Entity.Settings.DoChangeMargin)
                        .WithPostfixToken($"{currency}/{weightUnit}".AsToken());
                    formContext.AddFieldCheckBox(BestmixToken.Field_AddedCost, x => x.Settings.DoChangeAddedCost, OnDoChangeAddedCostEdited).TriggersOnPropertyChanged = true;
                    formContext.AddFieldNumeric(BestmixToken.Field_DefaultValue, x => x.Settings.AddedCost, DisplayWidth.W150, _ => {
                            IsDirty = true;
                            return Task.CompletedTask;
                        }).WithIndentation(25).
                        WithNumberOfDecimals(2).
                        WithDynamicIsVisible(() => Entity.Settings.DoChangeAddedCost)
                        .WithPostfixToken($"{currency}/{weightUnit}".AsToken());
                }

                // Blocked recipe has only a checkbox, which is not set to trigger on property
                // changed.
                formContext.AddFieldCheckBox(BestmixToken.Field_BlockedRecipe, x => x.Settings.DoChangeBlockedRecipe, FlagIsDirty);

                // The composition fields need the SetCompositionState permission plus at least one
                // change-to permission, single or multilevel. For example, SetCompositionState
                // together with only ChangeToManualMultilevelRecipe is enough, giving manualRecipe
                // true and the others false.
                bool showChanged = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetCompositionState);
                bool optimizableRecipe = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableRecipe) || Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableMultilevelRecipe);
                bool manualRecipe = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualRecipe) || Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualMultilevelRecipe);
                bool fixedRecipe = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedRecipe) || Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedMultilevelRecipe);

                if (showChanged && (optimizableRecipe || manualRecipe || fixedRecipe))
                {
                    formContext.AddFieldCheckBox(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_RecipeComposition, x => x.Settings.DoChangeRecipeComposition, OnDoChangeRecipeCompositionEdited).TriggersOnPropertyChanged = true;
                    // The offered states are limited by the three permission flags. Picking a
                    // value stores it and also sets DoChangeRecipeComposition to true, so choosing
                    // a value has the same effect as ticking the checkbox. Null input is allowed.
                    formContext.AddFieldEnumLookup(BestmixToken.Field_DefaultValue, x => x.Settings.CompositionState, BestmixFormulaCompositionState.GetAllMainWithPermissions(optimizableRecipe, manualRecipe, fixedRecipe), value =>
                    {
                        IsDirty = true;
                        Entity.Settings.CompositionState = value;
                        Entity.Settings.DoChangeRecipeComposition = true;
                        return Task.CompletedTask;
                    }, DisplayWidth.Auto, allowNullInput: true).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeRecipeComposition);
                    formContext.AddFieldCheckBox(BestmixToken.Field_WhenUsedAsSubRecipe, x => x.Settings.DoChangeWhenUsedAsSubRecipe, OnDoChangeWhenUsedAsSubRecipeEdited).TriggersOnPropertyChanged = true;
                    // Same pattern for the sub-recipe case: the offered states depend on the
                    // permission flags, and choosing a value sets DoChangeWhenUsedAsSubRecipe.
                    formContext.AddFieldEnumLookup(BestmixToken.Field_DefaultValue, x => x.Settings.CompositionStateInc, BestmixFormulaCompositionState.GetAllIncWithPermissions(optimizableRecipe, manualRecipe, fixedRecipe), value =>
                    {
                        IsDirty = true;
                        Entity.Settings.CompositionStateInc = value;
                        Entity.Settings.DoChangeWhenUsedAsSubRecipe = true;
                        return Task.CompletedTask;
                    }, DisplayWidth.Auto, allowNullInput: true).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeWhenUsedAsSubRecipe);
                }

                formContext.AddFieldCheckBox(BestmixToken.Field_TypeWhenUsedInMultiblend, x => x.Settings.DoChangeTypeWhenUsedInMultiblend, OnDoChangeWhenUsedInMultiblendEdited).TriggersOnPropertyChanged = true;
                // The multiblend type lists every optimization type regardless of permissions,
                // accepts null, and reports changes to OnTypeWhenUsedInMultiblendChanged.
                formContext.AddFieldEnumLookup(BestmixToken.Field_DefaultValue, x => x.Settings.TypeWhenUsedInMultiblendName, BestmixMultiblendOptimizationType.GetAll(), OnTypeWhenUsedInMultiblendChanged, DisplayWidth.W300, allowNullInput: true).WithIndentation(25).WithDynamicIsVisible(() => Entity.Settings.DoChangeTypeWhenUsedInMultiblend);
            }

            // The entity is attached only after all fields exist, and then the finished context
            // replaces ActionsSettingsFormContext.
            formContext.Entity = Entity;
            ActionsSettingsFormContext = formContext;
        }
    }
}
