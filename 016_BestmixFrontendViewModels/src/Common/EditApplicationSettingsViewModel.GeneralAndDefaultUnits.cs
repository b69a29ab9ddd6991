/*
 * Builds the form contexts for two sections of the application settings dialog. The general
 * section has lookup fields for the language and unit system used in ingredient calculation
 * output. The default-units section has base-unit lookups for weight, volume, other and currency
 * units. Each builder awaits its list objects from ApiClient, wraps them in lookup edit contexts,
 * adds fields bound to ApplicationSettings properties with edit callbacks, and then binds the form
 * to WorkingCopy. The default-units builder also stores four per-type availability flags in
 * fields, and these flags decide which base-unit fields are required.
 */
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase,
    ICanConfirm,
    ICanCancel
{
    #region General

    /// <summary>
    /// The two API calls are awaited one after the other, so the form is returned only after both
    /// lists have loaded.
    /// </summary>
    private async Task<NorrorelFormContext<ApplicationSettings>> CreateGeneralFormCtx()
    {
        var ctx = new NorrorelFormContext<ApplicationSettings>(this);

        // The title is added first, so it appears above both lookup fields in this section.
        ctx.AddFieldTitle(BestmixToken.UiLabel_CalculateIngredientSettings);

        var dataLanguages = await ApiClient.GetListObjects<ListDataLanguage>(null, false);
        var dataLanguageCtx = GridContextBuilder.CreateLookupEditContext(dataLanguages);
        ctx.AddFieldLookupedit(
            BestmixToken.Field_ApplicationSetting_CalculateIngredientOutputLanguage,
            entity => entity.CalculateIngredientOutputLanguage,
            dataLanguageCtx,
            (DisplayWidth)300,
            OnCalculateIngredientOutputLanguageEdit
        );

        var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>(null, false);
        var byIngredientUnitSystemCtx = GridContextBuilder.CreateLookupEditContext(unitSystems);
        ctx.AddFieldLookupedit(
            BestmixToken.Field_ApplicationSetting_CalculateIngredientOutputUnitSystem,
            entity => entity.CalculateIngredientOutputUnitSystem,
            byIngredientUnitSystemCtx,
            (DisplayWidth)300,
            OnCalculateIngredientOutputUnitSystemEdit
        );

        // The entity is assigned only after every field has been added, so the form binds to the
        // dialog's working copy and not to a separate instance.
        ctx.Entity = WorkingCopy;

        return ctx;
    }

    #endregion

    #region DefaultUnits

    private async Task<NorrorelFormContext<ApplicationSettings>> CreateDefaultUnitsFormCtx()
    {
        var ctx = new NorrorelFormContext<ApplicationSettings>(this);

        // The unit list is fetched once and reused for all four availability flags and all four
        // lookup contexts.
        var units = await ApiClient.GetListObjects<ListUnit>(null, false);

        // Each flag comes from IsAnyUnitOfTypeAvailable on the same unit list. The flags are kept
        // in fields, so they stay set after this method returns.
        _unitsOfTypeWeightAvailable = IsAnyUnitOfTypeAvailable(
            units,
            BestmixUnitType.WeightUnit.Name
        );
        _unitsOfTypeVolumeAvailable = IsAnyUnitOfTypeAvailable(
            units,
            BestmixUnitType.VolumeUnit.Name
        );
        _unitsOfTypeOtherAvailable = IsAnyUnitOfTypeAvailable(
            units,
            BestmixUnitType.OtherUnit.Name
        );
        _unitsOfTypeCurrencyAvailable = IsAnyUnitOfTypeAvailable(
            units,
            BestmixUnitType.CurrencyUnit.Name
        );

        var baseUnitWeightCtx = CreateUnitLookupCtx(units, BestmixUnitType.WeightUnit.Name);
        // The required flag follows the weight availability flag, so when that flag is false the
        // base weight field is not marked required.
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_BaseUnitWeight, entity => entity.BaseUnitWeight, baseUnitWeightCtx, (DisplayWidth)300, UpdateBaseUnitWeight).WithIsRequired(_unitsOfTypeWeightAvailable);

        var baseUnitVolumeCtx = CreateUnitLookupCtx(units, BestmixUnitType.VolumeUnit.Name);
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_BaseUnitVolume, entity => entity.BaseUnitVolume, baseUnitVolumeCtx, (DisplayWidth)300, UpdateBaseUnitVolume).WithIsRequired(_unitsOfTypeVolumeAvailable);

        var baseUnitOtherCtx = CreateUnitLookupCtx(units, BestmixUnitType.OtherUnit.Name);
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_BaseUnitOther, entity => entity.BaseUnitOther, baseUnitOtherCtx, (DisplayWidth)300, UpdateBaseUnitOther).WithIsRequired(_unitsOfTypeOtherAvailable);

        var baseUnitCurencyCtx = CreateUnitLookupCtx(units, BestmixUnitType.CurrencyUnit.Name);
        // The currency field uses the OnBaseUnitCurrencyEdit callback, while the other three base
        // units use Update callbacks.
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_BaseUnitCurrency, entity => entity.BaseUnitCurrency, baseUnitCurencyCtx, (DisplayWidth)300, OnBaseUnitCurrencyEdit).WithIsRequired(_unitsOfTypeCurrencyAvailable);

        ctx.Entity = WorkingCopy;

        return ctx;
    }

    #endregion
}
