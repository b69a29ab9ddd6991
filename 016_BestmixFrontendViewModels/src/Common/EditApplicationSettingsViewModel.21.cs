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

    private async Task<NorrorelFormContext<ApplicationSettings>> CreateGeneralFormCtx()
    {
        var ctx = new NorrorelFormContext<ApplicationSettings>(this);

        ctx.AddFieldTitle(BestmixToken.UiLabel_CalculateIngredientSettings);

        // The language list is fetched each time the form is created, so the lookup reflects the
        // current server data.
        var dataLanguages = await ApiClient.GetListObjects<ListDataLanguage>(null, false);
        var dataLanguageCtx = GridContextBuilder.CreateLookupEditContext(dataLanguages);
        ctx.AddFieldLookupedit(
            BestmixToken.Field_ApplicationSetting_CalculateIngredientOutputLanguage,
            entity => entity.CalculateIngredientOutputLanguage,
            dataLanguageCtx,
            (DisplayWidth)300,
            OnCalculateIngredientOutputLanguageChanged
        );

        var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>(null, false);
        var byIngredientUnitSystemCtx = GridContextBuilder.CreateLookupEditContext(unitSystems);
        ctx.AddFieldLookupedit(
            BestmixToken.Field_ApplicationSetting_CalculateIngredientOutputUnitSystem,
            entity => entity.CalculateIngredientOutputUnitSystem,
            byIngredientUnitSystemCtx,
            (DisplayWidth)300,
            OnCalculateIngredientOutputUnitSystemChanged
        );

        // The entity is assigned after all fields are registered, so the fields are bound to
        // WorkingCopy rather than the stored settings. Edits stay in the copy until the dialog is
        // confirmed.
        ctx.Entity = WorkingCopy;

        return ctx;
    }

    #endregion

    #region DefaultUnits

    private async Task<NorrorelFormContext<ApplicationSettings>> CreateDefaultUnitsFormCtx()
    {
        var ctx = new NorrorelFormContext<ApplicationSettings>(this);

        // Units are loaded once and shared by the availability checks and all four lookups, so
        // they all agree on the same snapshot.
        var units = await ApiClient.GetListObjects<ListUnit>(null, false);

        // These flags are set before the fields below are built, because each WithIsRequired call
        // reads its flag once at build time. The fields are only required when units of that type
        // exist, so a database with no currency units can still be saved without a base currency.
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

        // Each lookup lists only units of its own type, so a weight unit cannot be chosen as the
        // base volume.
        var baseUnitWeightCtx = CreateUnitLookupCtx(units, BestmixUnitType.WeightUnit.Name);
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_BaseUnitWeight, entity => entity.BaseUnitWeight, baseUnitWeightCtx, (DisplayWidth)300, OnBaseUnitWeightChanged).WithIsRequired(_unitsOfTypeWeightAvailable);

        var baseUnitVolumeCtx = CreateUnitLookupCtx(units, BestmixUnitType.VolumeUnit.Name);
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_BaseUnitVolume, entity => entity.BaseUnitVolume, baseUnitVolumeCtx, (DisplayWidth)300, OnBaseUnitVolumeChanged);

        var baseUnitOtherCtx = CreateUnitLookupCtx(units, BestmixUnitType.OtherUnit.Name);
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_BaseUnitOther, entity => entity.BaseUnitOther, baseUnitOtherCtx, (DisplayWidth)300, OnBaseUnitOtherChanged).WithIsRequired(_unitsOfTypeOtherAvailable);

        var baseUnitCurencyCtx = CreateUnitLookupCtx(units, BestmixUnitType.CurrencyUnit.Name);
        ctx.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_BaseUnitCurrency, entity => entity.BaseUnitCurrency, baseUnitCurencyCtx, (DisplayWidth)300, OnBaseUnitCurrencyChanged).WithIsRequired(_unitsOfTypeCurrencyAvailable);

        // Same as in the general form: the fields bind to WorkingCopy, so the edits can be
        // discarded on cancel.
        ctx.Entity = WorkingCopy;

        return ctx;
    }

    #endregion

    #region CrossReferenceTableLookups

    private void AddCrossReferenceTableLookups(NorrorelFormContext<ApplicationSettings> ctx)
    {
        // If _listCrossReferenceTables is null, the ?. passes null on to
        // AddCrossReferenceTableLookup instead of an empty sequence. The filter is deferred, so it
        // runs against the list as it is when the lookup enumerates it, not as it is here.
        var ingredientCrossReferenceTables = _listCrossReferenceTables?
            .Where(x => x.TableType.IdAsEnum == BestmixCrossReferenceTableType.IngredientCrossReferenceTable);
        // Each lookup is restricted to tables of one type, so a field can only be bound to a table
        // of the matching kind. The string argument must match the name used for this reference by
        // the ExESS connector lookup, and a typo is not caught at compile time.
        AddCrossReferenceTableLookup(ctx, ingredientCrossReferenceTables, BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name, BestmixToken.Field_Ingredient, x => x.ExessConnectorCrossReferenceTables.IngredientCrossReference, "IngredientCrossReferenceId", BestmixConnectorType.ExESS.Name);

        var recipeCrossReferenceTables = _listCrossReferenceTables?
            .Where(x => x.TableType.IdAsEnum == BestmixCrossReferenceTableType.RecipeCrossReferenceTable);
        AddCrossReferenceTableLookup(ctx, recipeCrossReferenceTables, BestmixCrossReferenceTableType.RecipeCrossReferenceTable.Name, BestmixToken.Field_Recipe, x => x.ExessConnectorCrossReferenceTables.RecipeCrossReference, "RecipeCrossReferenceId", BestmixConnectorType.ExESS.Name);

        var productMasterCrossReferenceTables = _listCrossReferenceTables?
            .Where(x => x.TableType.IdAsEnum == BestmixCrossReferenceTableType.ProductMasterCrossReferenceTable);
        AddCrossReferenceTableLookup(ctx, productMasterCrossReferenceTables, BestmixCrossReferenceTableType.ProductMasterCrossReferenceTable.Name, BestmixToken.Field_Product, x => x.ExessConnectorCrossReferenceTables.ProductMasterCrossReference, "ProductMasterCrossReferenceId", BestmixConnectorType.ExESS.Name);

        var dataLanguageCrossReferenceTables = _listCrossReferenceTables?
            .Where(x => x.TableType.IdAsEnum == BestmixCrossReferenceTableType.DataLanguageCrossReferenceTable);
        AddCrossReferenceTableLookup(ctx, dataLanguageCrossReferenceTables, BestmixCrossReferenceTableType.DataLanguageCrossReferenceTable.Name, NorrorelTranslateToken.Field_Language, x => x.ExessConnectorCrossReferenceTables.LanguageCrossReference, "LanguageCrossReferenceId", BestmixConnectorType.ExESS.Name);
    }

    #endregion
}
