/*
 * Builds the form that edits a user's working dataset in the settings dialog, binding every field
 * to the dialog's WdsEdit object. Lookup fields get grid contexts from CommonGridContexts, some
 * filtered by unit subtype, and their edit callbacks write only the chosen row's Id into WdsEdit's
 * matching foreign key. Most selectable fields take the caller's areDetailsScreenOpen expression
 * to switch read-only state and the clear button on and off. The optional customer and site fields
 * are added only when Wds already holds those ids. The entity is attached last and the finished
 * context is returned.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System.Linq.Expressions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common
{
    public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        #region CreateFormContextForWorkingDataSet

        /// <summary>
        /// <para>Creates the form context for the WorkingDataset details dialog configuration</para>
        /// </summary>
        /// <param name="areDetailsScreenOpen">The are the WDS details open</param>
        /// <returns>The form context for the WorkingDataSet details dialog</returns>
        private async Task<NorrorelFormContext<WorkingDataSet>> CreateFormContextForWorkingDataset(Expression<Func<bool>> areDetailsScreenOpen)
        {
            // A new context per call, so each time the dialog builds this form it gets its own
            // field list and grid contexts.
            var ctx = new NorrorelFormContext<WorkingDataSet>();

            // The title comes first so it heads the field list; fields then appear in the order
            // they are added below.
            ctx.AddFieldTitle(TranslateTokens.BestmixToken.UiLabel_Working_Dataset);
            // Every field below uses a display width of 300 except the composition lookup, which
            // uses DisplayWidth.Medium.
            ctx.LabelWidth = 200;
            // Validation stays on so that fields marked WithIsRequired (unit system, currency,
            // price weight unit) are checked.
            ctx.NoValidationRequired = false;

            // Nutrition table
            var nutritionTableInputGridContext = await CommonGridContexts.CreateGridContextForLookupEdit<ListNutrientSelectionTable>();
            // Rows the current user is blocked from by security are left out of the nutrient table
            // lookup list.
            nutritionTableInputGridContext.HideEntitiesBlockedBySecurity = true;
            // This lookup is neither required nor tied to areDetailsScreenOpen, so it stays
            // editable and clearable while the details screen is open.
            ctx.AddFieldLookupedit(
                TranslateTokens.BestmixToken.Field_NutrientSelectionTable,
                x => x.NutrientSelectionTable,
                nutritionTableInputGridContext,
                displayWidth: (DisplayWidth)300,
                onFieldUserEdited: async o =>
                {
                    // Completed-task await only gives the async lambda something to await; the
                    // handler does its work synchronously.
                    await Task.CompletedTask;
                    // When the user picks the object already held by WdsEdit, nothing is written,
                    // so the foreign key is left alone.
                    if (o == WdsEdit.NutrientSelectionTable)
                        return;

                    // Only the Id is written; clearing the field gives null through o?.Id, so the
                    // link is removed rather than failing.
                    WdsEdit.NutrientSelectionTableId = o?.Id;
                });

            // Unit system
            var unitSystemGridContext = await CommonGridContexts.CreateGridContextForLookupEdit<ListUnitSystem>();
            // Unit system is required and becomes read-only with its clear button hidden while
            // areDetailsScreenOpen is true; that expression is passed unevaluated so the state can
            // follow it rather than its value at build time.
            ctx.AddFieldLookupedit(
                    TranslateTokens.BestmixToken.Field_UnitSystem,
                    x => x.UnitSystem,
                    unitSystemGridContext,
                    displayWidth: (DisplayWidth)300,
                    onFieldUserEdited: async o =>
                    {
                        // Same pattern as the nutrient table handler: no-op when the selection
                        // matches WdsEdit.UnitSystem, else store its Id or null.
                        await Task.CompletedTask;
                        // Comparing against the bound navigation property stops a re-selection of
                        // the current value from rewriting the key.
                        if (o == WdsEdit.UnitSystem)
                            return;
                        // The three read-only text fields that follow read their units through
                        // WdsEdit.UnitSystem, so what they show depends on the unit system this
                        // key points to.
                        WdsEdit.UnitSystemId = o?.Id;
                    })
                .WithIsRequired()
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.General,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.Field_UnitSystem),
                        TranslateTokens.BestmixToken.UiLabel_SelectionChangeNotPossible, this)
                )
                 .WithDynamicIsReadOnly(areDetailsScreenOpen)
                 .WithDynamicHideClear(areDetailsScreenOpen);


            // Unit system composition weight unit
            ctx
                .AddFieldText(
                    TranslateTokens.BestmixToken.Field_CompositionWeightUnit,
                    x => x.UnitSystem.CompositionUnit.DisplayValue,
                    displayWidth: (DisplayWidth)300)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.General,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.Field_CompositionWeightUnit),
                        TranslateTokens.BestmixToken.UiLabel_Wds_CompositionWeightUnitInfo, this)
                )
                .WithIsReadOnly()
                .WithShowFailureIndicator(false)
                .WithIsOneWayBinding();

            // Unit system composition volume unit
            ctx
                .AddFieldText(
                    TranslateTokens.BestmixToken.Field_CompositionVolumeUnit,
                    x => x.UnitSystem.CompositionVolumeUnit.DisplayValue,
                    displayWidth: (DisplayWidth)300)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.General,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.Field_CompositionVolumeUnit),
                        TranslateTokens.BestmixToken.UiLabel_Wds_CompositionVolumeUnitInfo, this)
                )
                .WithIsReadOnly()
                .WithShowFailureIndicator(false)
                .WithIsOneWayBinding();


            // Unit system conversion analysis volume unit
            ctx
                .AddFieldText(
                    TranslateTokens.BestmixToken.Field_AnalysisVolumeUnit,
                    x => x.UnitSystem.AnalysisVolumeUnit.DisplayValue, displayWidth: (DisplayWidth)300)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.General,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.Field_AnalysisVolumeUnit),
                        TranslateTokens.BestmixToken.UiLabel_Wds_AnalysisVolumeUnitInfo, this)
                )
                .WithIsReadOnly()
                .WithShowFailureIndicator(false)
                .WithIsOneWayBinding();

            #region Units

            // consumption weight unit field
            var filterConsumptionWeightUnit = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);
            // The filter matches ListUnit.DomainSubTypeName to the weight unit type name, so only
            // weight units are offered; the first argument is passed as null.
            var unitsConsumptionWeightUnit = await CommonGridContexts.CreateGridContextForLookupEdit<ListUnit>(null, filterConsumptionWeightUnit);
            // Consumption weight unit is optional and shows no failure indicator, yet like the
            // unit system it locks while the details screen is open.
            ctx.AddFieldLookupedit(
                    TranslateTokens.BestmixToken.Field_ConsumptionWeightUnit,
                    x => x.ConsumptionWeightUnit,
                    unitsConsumptionWeightUnit,
                    displayWidth: (DisplayWidth)300,
                    onFieldUserEdited: async o =>
                    {
                        // Synchronous handler wrapped in an async lambda, as in the other lookups.
                        await Task.CompletedTask;
                        // No write when the chosen unit is the one WdsEdit already references.
                        if (o == WdsEdit.ConsumptionWeightUnit)
                            return;
                        // Stores the unit's Id, or null when the user clears the field.
                        WdsEdit.ConsumptionWeightUnitId = o?.Id;
                    })
                .WithShowFailureIndicator(false)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.General,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.Field_ConsumptionWeightUnit),
                        TranslateTokens.BestmixToken.UiLabel_Wds_ConsumptionWeightUnitInfo, this)
                )
                .WithDynamicIsReadOnly(areDetailsScreenOpen)
                .WithDynamicHideClear(areDetailsScreenOpen);

            // currency unit field
            var filterCurrency = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.CurrencyUnit.Name);
            // Separate grid context filtered to currency units, so the currency list never mixes
            // in weight units.
            var unitsCurrency = await CommonGridContexts.CreateGridContextForLookupEdit<ListUnit>(null, filterCurrency);
            // Currency is required and locks with the details screen, like the unit system.
            ctx.AddFieldLookupedit(
                    TranslateTokens.BestmixToken.Field_Currency,
                    x => x.UserSettingsCurrency,
                    unitsCurrency,
                    displayWidth: (DisplayWidth)300,
                    onFieldUserEdited: async o =>
                    {
                        // Same no-op-on-same-selection pattern as the other lookups.
                        await Task.CompletedTask;
                        // Compares against WdsEdit.UserSettingsCurrency, the property this lookup
                        // is bound to.
                        if (o == WdsEdit.UserSettingsCurrency)
                            return;
                        // Writes the currency Id, or null on clear, into UserSettingsCurrencyId.
                        WdsEdit.UserSettingsCurrencyId = o?.Id;
                    })
                .WithIsRequired()
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.General,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.Field_Currency),
                        TranslateTokens.BestmixToken.UiLabel_SelectionChangeNotPossible, this)
                )
                .WithDynamicIsReadOnly(areDetailsScreenOpen)
                .WithDynamicHideClear(areDetailsScreenOpen);

            // Whether this field exists is decided from Wds when the form is built, not from
            // WdsEdit, so a later change to the id does not add or remove it.
            if (Wds.CustomerCurrencyId != null)
            {
                // Read-only, one-way text showing the customer currency's DisplayValue; its info
                // dialog uses the field token itself as the title rather than the tooltip token
                // with parameters.
                ctx.AddFieldText(
                    TranslateTokens.BestmixToken.Field_CustomerCurrency,
                    x => x.CustomerCurrency.DisplayValue,
                    displayWidth: (DisplayWidth)300)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            NorrorelImage.General,
                            TranslateTokens.BestmixToken.Field_CustomerCurrency,
                            TranslateTokens.BestmixToken.Field_CustomerWdsCurrencyForUserSettings, this)
                    )
                    .WithIsReadOnly()
                    .WithIsOneWayBinding();
            }

            // Checked once at build time against Wds, like the customer currency check above.
            if (Wds.SiteCurrencyId != null)
            {
                // Read-only, one-way display of the site currency's DisplayValue.
                ctx.AddFieldText(
                    TranslateTokens.BestmixToken.Field_SiteCurrency,
                    x => x.SiteCurrency.DisplayValue,
                    displayWidth: (DisplayWidth)300)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            NorrorelImage.General,
                            TranslateTokens.BestmixToken.Field_SiteCurrency,
                            TranslateTokens.BestmixToken.Field_SiteWdsCurrencyForUserSettings, this)
                    )
                    .WithIsReadOnly()
                    .WithIsOneWayBinding();
            }


            // price weight unit field
            var filterPriceWeightUnit = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);
            // Built with the same weight unit filter as the consumption weight unit, but as its
            // own grid context, so each lookup gets an independent context.
            var unitsPriceWeightUnit = await CommonGridContexts.CreateGridContextForLookupEdit<ListUnit>(null, filterPriceWeightUnit);
            // Price weight unit is required and locks with the details screen.
            ctx.AddFieldLookupedit(
                    TranslateTokens.BestmixToken.Field_PriceWeightUnit,
                    x => x.UserSettingsPriceWeightUnit,
                    unitsPriceWeightUnit,
                    displayWidth: (DisplayWidth)300,
                    onFieldUserEdited: async o =>
                    {
                        // Async wrapper around synchronous work, as in every handler here.
                        await Task.CompletedTask;
                        // Re-selecting the current price weight unit leaves WdsEdit untouched.
                        if (o == WdsEdit.UserSettingsPriceWeightUnit)
                            return;
                        // Saves the chosen unit's Id, or null when cleared.
                        WdsEdit.UserSettingsPriceWeightUnitId = o?.Id;
                    })
                .WithIsRequired()
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.General,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.Field_PriceWeightUnit),
                        TranslateTokens.BestmixToken.UiLabel_SelectionChangeNotPossible, this)
                )
                .WithDynamicIsReadOnly(areDetailsScreenOpen)
                .WithDynamicHideClear(areDetailsScreenOpen);


            // Added only when Wds has a customer price weight unit id when the form is built.
            if (Wds.CustomerPriceWeightUnitId != null)
            {
                // Unlike the currency text fields, this binds x.CustomerPriceWeightUnit itself
                // rather than a DisplayValue property.
                ctx.AddFieldText(
                    TranslateTokens.BestmixToken.Field_CustomerPriceWeightUnit,
                    x => x.CustomerPriceWeightUnit,
                    displayWidth: (DisplayWidth)300)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            NorrorelImage.General,
                            TranslateTokens.BestmixToken.Field_CustomerPriceWeightUnit,
                            TranslateTokens.BestmixToken.Field_CustomerWdsPriceWeightUnitForUserSettings, this)
                    )
                    .WithIsReadOnly()
                    .WithIsOneWayBinding();
            }

            // Added only when Wds has a site price weight unit id when the form is built.
            if (Wds.SitePriceWeightUnitId != null)
            {
                // Also binds the unit object itself, read-only and one-way.
                ctx.AddFieldText(
                    TranslateTokens.BestmixToken.Field_SitePriceWeightUnit,
                    x => x.SitePriceWeightUnit,
                    displayWidth: (DisplayWidth)300)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            NorrorelImage.General,
                            TranslateTokens.BestmixToken.Field_SitePriceWeightUnit,
                            TranslateTokens.BestmixToken.Field_SiteWdsPriceWeightUnitForUserSettings, this)
                    )
                    .WithIsReadOnly()
                    .WithIsOneWayBinding();
            }

            #endregion


            #region Fields

            // composition display type
            var values = BestmixCompositionDisplayType.GetAll();
            // The choices come from BestmixCompositionDisplayType.GetAll() and the field binds the
            // type's name string; it locks with the details screen but gets no
            // WithDynamicHideClear call.
            ctx.AddFieldEnumLookup(
                    TranslateTokens.BestmixToken.Navigation_Composition,
                    x => x.CompositionDisplayTypeName,
                    enumList: values,
                    selectedItemChanged: async o =>
                    {
                        // Async wrapper only; the body runs synchronously.
                        await Task.CompletedTask;
                        // Values are strings here, so == compares their contents; an unchanged
                        // name is not written again.
                        if (o == WdsEdit.CompositionDisplayTypeName)
                            return;
                        // Unlike the lookups, this assigns the selected name itself rather than an
                        // Id.
                        WdsEdit.CompositionDisplayTypeName = o;
                    },
                    displayWidth: DisplayWidth.Medium)
                .WithShowFailureIndicator(false)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.General,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.Navigation_Composition),
                        TranslateTokens.BestmixToken.UiLabel_SelectionChangeNotPossible, this)
                )
                .WithDynamicIsReadOnly(areDetailsScreenOpen);
            #endregion

            #region ForecastList

            // forecastlists field
            var filterForecastList = new NorrorelFilter<ListForecastList>(x => x.CustomerId, NorrorelFilterOperator.Equals, -1);
            // The filter keeps only forecast lists whose CustomerId equals -1.
            var forecastListContext = await CommonGridContexts.CreateGridContextForLookupEdit<ListForecastList>(null, filterForecastList);
            // Forecast lists blocked by security for the current user are also hidden.
            forecastListContext.HideEntitiesBlockedBySecurity = true;
            // Forecast list is optional and locks, with its clear button hidden, while the details
            // screen is open.
            ctx.AddFieldLookupedit(
                    TranslateTokens.BestmixToken.Field_ForecastList,
                    x => x.ForecastList,
                    forecastListContext,
                    displayWidth: (DisplayWidth)300,
                    onFieldUserEdited: async o =>
                    {
                        // Async wrapper around a synchronous body.
                        await Task.CompletedTask;
                        // No write when the chosen forecast list is the one already referenced.
                        if (o == WdsEdit.ForecastList)
                            return;
                        // Writes the list's Id, or null on clear, into ForecastListId.
                        WdsEdit.ForecastListId = o?.Id;
                    })
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.General,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken.Field_ForecastList),
                        TranslateTokens.BestmixToken.UiLabel_SelectionChangeNotPossible, this)
                )
                .WithDynamicIsReadOnly(areDetailsScreenOpen)
                .WithDynamicHideClear(areDetailsScreenOpen);
            #endregion
            // All fields are added before the entity is attached; from here the form reads and
            // writes WdsEdit, so every handler above changes that same object.
            ctx.Entity = WdsEdit;
            // The caller receives the context fully configured and already bound to WdsEdit.
            return ctx;
        }
        #endregion

    }
}
