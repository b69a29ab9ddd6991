/*
 * Builds the batch-processing action settings form that the configuration view model shows for
 * lots, samples, product refresh and production orders, and handles edits to a few settings
 * fields. Each builder fetches lookup lists through ApiClient and builds a new NorrorelFormContext
 * over the Configuration entity. It adds checkbox toggles, with indented value fields beneath
 * them, and then publishes the form through ActionsSettingsFormContext. Date value fields appear
 * only when IsOpenedFromWizard is set. The change handlers write straight into Entity.Settings,
 * update visibility flags or the reference nutrient field's postfix, and set IsDirty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Domain.DomainObjects.Configuration>
    {
        /// <summary>
        /// Builds the lot action form. There is a status toggle with a status lookup, plus toggles
        /// for the intake, available and shelf-life dates, whose value pickers exist only in the
        /// wizard.
        /// </summary>
        private async Task CreateAndSetBatchProcessingLotDetailActionsSettingsFormContextAsync()
        {
            // #region Setup foreign key lookups

            var statusSearchFilter = new ApiFilter { {"HasReadPermission", true.ToString()} };
            // The server filter only asks for readable statuses. Narrowing them to statuses whose
            // ForDomainTypeName is the lot domain type happens here, on the client, after the call
            // returns.
            var statusList = (await ApiClient.GetListObjects<ListStatus>(statusSearchFilter)).Where(
                status => status.ForDomainTypeName == BestmixDomainType.Lot.Name).ToList();

            // #endregion

            //Formcontext
            var actionsSettingsFormContext = new NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration>(this);
            {
                // #region Toggles
                // Toggle DoChangeStatus
                actionsSettingsFormContext
                    .AddFieldCheckBox(
                        BestmixToken.UiLabel_ChangeStatus,
                        x => x.Settings.DoChangeStatus,
                        OnDoChangeStatus
                    );

                //Fields for DoChangeStatus
                actionsSettingsFormContext
                    .AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.Field_DefaultValue,
                        x => x.Settings.ChangeStatus,
                        statusList,
                        additionalOnSelectItemChanged: OnStatusValueChanged)
                    .WithIndentation();

                // Toggle DoChangeIntakeDate
                actionsSettingsFormContext
                    .AddFieldCheckBox(
                        BestmixToken.UiLabel_ChangeLotIntakeDate,
                        x => x.Settings.DoChangeIntakeDate,
                        OnDoChangeIntakeDateEdited
                    );

                //Fields for DoChangeIntakeDate
                if (IsOpenedFromWizard)
                {
                    // Without the wizard the intake-date toggle is still shown, but no date value
                    // can be entered on this form.
                    actionsSettingsFormContext
                        .AddFieldDateTime(
                            BestmixToken.Field_DefaultValue,
                            x => x.Settings.ChangeIntakeDateLocal,
                            DisplayWidth.Width300,
                            onFieldUserEdited: OnChangeIntakeDateEdited
                        )
                        .WithIndentation();
                }

                // Toggle DoChangeAvailableDate
                actionsSettingsFormContext
                    .AddFieldCheckBox(
                        BestmixToken.UiLabel_ChangeLotAvailableDate,
                        x => x.Settings.DoChangeAvailableDate,
                        OnDoChangeAvailableDateEdited
                    );

                //Fields for DoChangeAvailableDate
                if (IsOpenedFromWizard)
                {
                    // Same wizard-only rule as the intake date. The picker binds
                    // ChangeAvailableDateLocal and reports edits through
                    // OnChangeAvailableDateEdited.
                    actionsSettingsFormContext
                        .AddFieldDateTime(
                            BestmixToken.Field_DefaultValue,
                            x => x.Settings.ChangeAvailableDateLocal,
                            DisplayWidth.Width300,
                            onFieldUserEdited: OnChangeAvailableDateEdited
                        )
                        .WithIndentation();
                }

                // Toggle DoChangeShelfLifeDate
                actionsSettingsFormContext
                    .AddFieldCheckBox(
                        BestmixToken.UiLabel_ChangeLotShelfLifeDate,
                        x => x.Settings.DoChangeShelfLifeDate,
                        OnDoChangeShelfLifeDateEdited
                    );

                //Fields for DoChangeShelfLifeDate
                if (IsOpenedFromWizard)
                {
                    // Wizard-only shelf-life date picker, bound to ChangeShelfLifeDateLocal.
                    actionsSettingsFormContext
                        .AddFieldDateTime(
                            BestmixToken.Field_DefaultValue,
                            x => x.Settings.ChangeShelfLifeDateLocal,
                            DisplayWidth.Width300,
                            onFieldUserEdited: OnChangeShelfLifeDateEdited
                        )
                        .WithIndentation();
                }
                // #endregion
            }

            // The entity is attached only after every field has been registered on the local
            // context.
            actionsSettingsFormContext.Entity = Entity;
            // The shared property is assigned only once the form is complete, so it never refers
            // to a half-built context. It replaces whichever form context a previous builder set.
            ActionsSettingsFormContext = actionsSettingsFormContext;
            // The explicit return has no effect; the task completes here either way.
            return;
        }

        /// <summary>
        /// Builds the sample action form, which has a single customer toggle followed by an
        /// indented customer lookup.
        /// </summary>
        private async Task CreateAndSetBatchProcessingSamplesDetailActionsSettingsFormContextAsync()
        {
            // #region Setup foreign key lookups
            var customerList = Permissions.FilterForGivenDomainTypeSecurityProperty(
                await ApiClient.GetListObjects<ListCustomer>(), BestmixDomainType.Sample, "CustomerId",
                EntityPermission.Update);
            // The customer list has already been narrowed to customers allowed for updating the
            // Sample CustomerId property. The entry with Id -1 is then dropped from the choices.
            // If there is no such entry, Find yields the default value and Remove leaves the list
            // unchanged.
            customerList.Remove(customerList.Find(x => x.Id == -1));
            // #endregion

            //Formcontext
            var actionsSettingsFormContext = new NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration>(this);
            {
                // #region Toggles

                // Toggle DoChangeCustomer
                actionsSettingsFormContext
                   .AddFieldCheckBox(
                       BestmixToken.UiLabel_ChangeCustomer,
                       x => x.Settings.DoChangeCustomer,
                       OnDoChangeEdited
                   );

                //Fields for DoChangeCustomer
                actionsSettingsFormContext
                    .AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.Field_DefaultValue,
                        x => x.Settings.ChangeCustomer,
                        customerList,
                       additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ChangeCustomerId"))
                    .WithIndentation();

                // #endregion
            }

            // Same finishing order as the lot form: bind the entity first, then publish the
            // context.
            actionsSettingsFormContext.Entity = Entity;
            ActionsSettingsFormContext = actionsSettingsFormContext;
            return;
        }

        /// <summary>
        /// Builds the product refresh form: a post-processing configuration lookup, a price list
        /// lookup that only appears when ShowPrices is set, and a checkbox for using target values
        /// from the recipe.
        /// </summary>
        private async Task CreateAndSetBatchProcessingProductRefreshFormContextAsync()
        {
            // #region Setup foreign key lookups
            var postProcessingConfigurationsSearchFilter = new ApiFilter
            {
                { "HasReadPermission", true.ToString() },
                { "ConfigurationComposedTypeName", BestmixConfigurationComposedType.PostProcessing.Name },
                { "IsPublic", bool.TrueString }
            };
            // Only public, readable configurations of the PostProcessing composed type are offered
            // as choices.
            var postProcessingConfigurationsList =
                await ApiClient.GetListObjects<ListConfiguration>(postProcessingConfigurationsSearchFilter);
            // #endregion

            //Formcontext
            var ctx = new NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration>(this);
            {
                // #region Fields for Batchprocessing
                // Recipe postprocessing
                var postProcessingConfigurationDropDown = ctx
                    .AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.UILabel_PostProcessingConfiguration,
                        x => x.Settings.PostProcessingRecipesConfiguration,
                        postProcessingConfigurationsList,
                       additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "PostProcessingRecipesConfigurationId"));

                // The post-processing configuration must be chosen when the form is opened from
                // the wizard; otherwise it can be left empty.
                postProcessingConfigurationDropDown.WithIsRequired(IsOpenedFromWizard);

                // pricelist
                if (ShowPrices)
                {
                    // The price lists are fetched inside the ShowPrices branch, so no request is
                    // made when prices are hidden.
                    var priceListsSearchFilter = new ApiFilter { { "HasReadPermission", true.ToString() } };
                    var priceListList =
                        await ApiClient.GetListObjects<ListIngredientPricelist>(priceListsSearchFilter);
                    // Choosing a price list writes its key into Settings under PriceListId through
                    // SetSettingsForeignKey. The dropdown is shown at the 600 width.
                    ctx
                        .AddFieldForeignKeyLookup(
                            null,
                            this,
                            BestmixToken.Field_Pricelist,
                            x => x.Settings.PriceList,
                            priceListList,
                           additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "PriceListId"))
                        .WithDisplayWidth(DisplayWidth.Width600);
                }

                //recipe target values
                ctx
                    .AddFieldCheckBox(
                        BestmixToken.Field_UseTargetValuesFromRecipe,
                        x => x.Settings.UseTargetValuesFromRecipe);
                // #endregion
            }

            // The entity is bound and then the finished context is published, in the same order as
            // the other builders.
            ctx.Entity = Entity;
            ActionsSettingsFormContext = ctx;
            return;
        }

        /// <summary>
        /// Builds the production order form. The price list toggle and lookup appear only when
        /// ShowPrices is set, the production line toggle and lookup always appear, and the
        /// production date picker is wizard-only.
        /// </summary>
        private async Task CreateAndSetBatchProcessingProductionOrdersDetailActionsSettingsFormContextAsync()
        {
            // #region Setup foreign key lookups

            var priceListsSearchFilter = new ApiFilter {{"HasReadPermission", true.ToString()},{"CustomerId", (-1).ToString()}};
            // Price lists are requested with HasReadPermission and CustomerId set to -1. They are
            // fetched even when ShowPrices is false and the price list field is never added.
            var priceLists =
                await ApiClient.GetListObjects<ListIngredientPricelist>(priceListsSearchFilter);

            // Production lines are requested with the same filter object, so that request also
            // carries HasReadPermission and CustomerId -1.
            var productionlines =
                await ApiClient.GetListObjects<ListProductionLine>(priceListsSearchFilter);
            // #endregion

            //Formcontext
            var actionsSettingsFormContext = new NorrorelFormContext<Bestmix.Domain.DomainObjects.Configuration>(this);
            {
                // #region Toggles

                //  DoChangeIngredientPriceList //pricelist
                if (ShowPrices)
                {
                    // Toggle DoChangeIngredientPriceList
                    actionsSettingsFormContext
                        .AddFieldCheckBox(
                            BestmixToken.UiLabel_ChangeIngredientPriceList,
                            x => x.Settings.DoChangeIngredientPriceList,
                            OnDoChangeChangeIngredientPriceListEdited
                        );

                    //Fields for DoChangeIngredientPriceList
                    actionsSettingsFormContext
                        .AddFieldForeignKeyLookup(
                            null,
                            this,
                            BestmixToken.Field_DefaultValue,
                            x => x.Settings.ChangeIngredientPriceList,
                            priceLists,
                           additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ChangeIngredientPriceListId"))
                        .WithIndentation();
                }

                // Toggle DoChangeProductionLine
                actionsSettingsFormContext
                    .AddFieldCheckBox(
                        BestmixToken.UiLabel_ChangeProductionLine,
                        x => x.Settings.DoChangeProductionLine,
                        OnDoChangeProductionLineEdited
                    );

                //Field for DoChangeProductionline //productionline
                actionsSettingsFormContext
                    .AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.Field_DefaultValue,
                        x => x.Settings.ChangeProductionLine,
                        productionlines,
                       additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "ChangeProductionLineId"))
                    .WithIndentation();


                // Toggle DoChangeProductionDate
                actionsSettingsFormContext
                    .AddFieldCheckBox(
                        BestmixToken.UiLabel_ChangeProductionDate,
                        x => x.Settings.DoChangeProductionDate,
                        OnDoChangeProductionDateEdited
                    );

                //Fields for DoChangeProductionOrderProductionDate
                if (IsOpenedFromWizard)
                {
                    // Wizard-only production date picker bound to ChangeProductionDateLocal; edits
                    // go to OnChangeProductionDateEdited.
                    actionsSettingsFormContext
                        .AddFieldDateTime(
                            BestmixToken.Field_DefaultValue,
                            x => x.Settings.ChangeProductionDateLocal,
                            DisplayWidth.Width300,
                            onFieldUserEdited: OnChangeProductionDateEdited
                        )
                        .WithIndentation();
                }

                // #endregion
            }

            // Attaches the entity after the fields, then replaces the shared form context.
            actionsSettingsFormContext.Entity = Entity;
            ActionsSettingsFormContext = actionsSettingsFormContext;
            return;
        }

        /// <summary>
        /// Handles a new reference nutrient selection. It stores the nutrient's key, clears the
        /// stored value when the selection is emptied, and relabels the value field with the
        /// nutrient's unit.
        /// </summary>
        private async Task OnReferenceNutrientChanged(ListNutrient listNutrient)
        {
            // The key is written under ReferenceNutrientId, and this is awaited before the value
            // and the label are updated.
            await SetSettingsForeignKey(listNutrient, "ReferenceNutrientId", false);

            // A value without a reference nutrient has no meaning, so clearing the nutrient also
            // clears ReferenceNutrientValue.
            if (listNutrient == null)
            {
                Entity.Settings.ReferenceNutrientValue = null;
            }

            // The value field may not exist on the current form, in which case there is nothing to
            // relabel.
            if (_referenceNutrientValueField != null)
            {
                // If the nutrient is null, the null-conditional passes null text, so no unit from
                // the previous nutrient is carried over.
                _referenceNutrientValueField.PostfixToken =
                    NorrorelTranslateToken.FromText(listNutrient?.UnitDescriptionOrNoDescription);
            }
        }

        /// <summary>
        /// Handles a new evaporation method selection. It records the method, clears both
        /// evaporation values and then shows only the input that matches the method. Example:
        /// picking the Evaporation name sets ShowEvaporation to true, leaves ShowEvaporationTill
        /// false and sets both values to null.
        /// </summary>
        private Task OnEvaporationMethodChanged(string selectedEvaporationMethod)
        {
            // Picking a method also switches the change toggle on, so the selection is applied
            // without a separate check.
            Entity.Settings.DoChangeEvaporationMethod = true;

            Entity.Settings.EvaporationMethod = selectedEvaporationMethod;
            // Both the percent and the till value are cleared on every change, so a value entered
            // under the old method is never kept under the new one.
            Entity.Settings.EvaporationPercent = null;
            Entity.Settings.EvaporationTill = null;
            ShowEvaporation = false;
            ShowEvaporationTill = false;

            // Any method name other than these two leaves both inputs hidden.
            if (selectedEvaporationMethod == BestmixFormulaEvaporationMethod.Evaporation.Name)
            {
                ShowEvaporation = true;
            }
            else if (selectedEvaporationMethod == BestmixFormulaEvaporationMethod.EvaporationTill.Name)
            {
                ShowEvaporationTill = true;
            }

            // Marks the view model as changed. The work is synchronous, so an already completed
            // task is returned.
            IsDirty = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records the multiblend type as the new TypeWhenUsedInMultiblendName and marks the form
        /// as changed.
        /// </summary>
        private Task OnTypeWhenUsedInMultiblendChanged(string selectedTypeWhenUsedInMultiblend)
        {
            // As with the evaporation method, selecting a value switches its change toggle on.
            Entity.Settings.DoChangeTypeWhenUsedInMultiblend = true;

            Entity.Settings.TypeWhenUsedInMultiblendName =
                selectedTypeWhenUsedInMultiblend;
            // Every call sets IsDirty, even when the same type is chosen again.
            IsDirty = true;
            return Task.CompletedTask;
        }
    }
}
