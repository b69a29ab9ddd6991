/*
 * Builds the general-settings section of the application settings dialog as a form bound to
 * ApplicationSettings. Setup loads nutrient, user-settings-profile and external-constraint lists
 * from the API, wraps each in a lookup-edit context, and adds fields that bind to properties of
 * the form's entity. Most fields pass an update callback kept in the partial class. Setup also
 * sets the shared _nutrientsAvailable flag, and it attaches WorkingCopy as the entity only after
 * every field has been added.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Awaits three API lists one after another. The areDetailsScreenOpen expression makes the
    /// reference-constraint field read-only and hides its clear button while it is true.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public async Task<NorrorelFormContext<ApplicationSettings>> Setup(Expression<Func<bool>> areDetailsScreenOpen)
    {
        var form = new NorrorelFormContext<ApplicationSettings>(this);

        var nutrients = await ApiClient.GetListObjects<ListNutrient>();

        // An empty nutrient list sets this flag to false, so the dry-matter and moisture fields
        // below are then not required.
        _nutrientsAvailable = nutrients.Any();

        var nutrientLookupEditContext = GridContextBuilder.CreateLookupEditContext(nutrients);

        form.AddFieldTitle(BestmixToken.Navigation_GeneralSettings);

        form.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_SystemNutrientDryMatter, x => x.SystemNutrientDryMatter, nutrientLookupEditContext, DisplayWidth._300,
                UpdateSystemNutrientDryMatter)
            .WithIsRequired(_nutrientsAvailable);

        var moistureLookupEditContext = GridContextBuilder.CreateLookupEditContext(nutrients);

        form.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_SystemNutrientMoisture, x => x.SystemNutrientMoisture, moistureLookupEditContext, DisplayWidth._300,
                UpdateSystemNutrientMoisture)
            .WithIsRequired(_nutrientsAvailable);

        // Density choices leave out the nutrient currently chosen as dry matter. The list is
        // filtered once, from WorkingCopy's value at the moment Setup runs; within this method it
        // is not rebuilt when the dry-matter choice changes.
        var excludeTheDryMatterNutrient = nutrients.Where(x => x.Id != WorkingCopy.SystemNutrientDryMatterId).ToList();
        var densityLookupEditContext = GridContextBuilder.CreateLookupEditContext(excludeTheDryMatterNutrient);

        form.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_SystemNutrientDensity, x => x.SystemNutrientDensity, densityLookupEditContext, DisplayWidth._300,
            UpdateSystemNutrientDensity);

        var listUserSettingsProfiles = await ApiClient.GetListObjects<ListUserSettingsProfile>();
        var userSettingsProfilesLookupEditContext = GridContextBuilder.CreateLookupEditContext(listUserSettingsProfiles);

        // The information button opens a dialog that names this field and explains restoring user
        // settings to the default.
        form.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_DefaultUserSettingsProfile, x => x.DefaultUserSettingsProfile, userSettingsProfilesLookupEditContext, DisplayWidth._300,
                UpdateDefaultUserSettingsProfile)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ApplicationSetting_DefaultUserSettingsProfile),
                BestmixToken.Tooltip_RestoreUserSettingsToDefault, this));

        // If either the unit system or its composition unit is null, the suffix is null and a null
        // element goes into the postfix token.
        var unitSuffix = Wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription;
        var batchWeightNumericField = form.AddFieldNumeric(BestmixToken.Field_BatchWeight, x => x.BatchWeightVisualValue, DisplayWidth._150, UpdateBatchWeightVisualValue);
        batchWeightNumericField.PostfixToken = NorrorelTranslateToken.FromText(new[] { unitSuffix });
        // Batch weight always shows two decimals, whatever the price-decimals setting says.
        batchWeightNumericField.NumberOfDecimals = 2;

        // The default report price field appears only when the user has at least one of the four
        // Multiblend tiers.
        if (Permissions.HasFeature(BestmixFeature.MultiblendPlatinum)
          || Permissions.HasFeature(BestmixFeature.MultiblendGold)
          || Permissions.HasFeature(BestmixFeature.MultiblendSilver)
          || Permissions.HasFeature(BestmixFeature.MultiblendBronze))
        {
            // The setting is stored as JSON and parsed to an int. A missing key falls back to 2
            // decimals, and a stored value of 4 gives 4 decimals.
            var priceDecimalsValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            form.AddFieldNumeric(BestmixToken.Field_DefaultPriceInReports, x => x.DefaultIngredientPriceInReports, DisplayWidth._150, UpdateDefaultIngredientPriceInReports)
                .WithNumberOfDecimals(priceDecimalsValue == null ? 2 : priceDecimalsValue.FromJson<int>())
                .WithDynamicPostfixToken(() => PriceWeightUnitToken);
        }

        var externals = await ApiClient.GetListObjects<ListExternalConstraint>();
        // Only sum constraints can serve as the reference ("External sum to use as ref"); ratio
        // and combination constraints are excluded.
        var notOtherConstraints = externals.Where(x => x.ExtraConstraintType == BestmixExternalMaterialConstraintType.Sum);
        var externalLookupEditContext = GridContextBuilder.CreateLookupEditContext(notOtherConstraints);
        form.AddFieldLookupedit(BestmixToken.Field_ApplicationSetting_ReferenceExternalConstraint, x => x.ReferenceExternalConstraint!, externalLookupEditContext, DisplayWidth._300,
                UpdateReferenceExternalConstraint)
            .WithDynamicIsReadOnly(areDetailsScreenOpen)
            .WithDynamicHideClear(areDetailsScreenOpen);

        // Every value of BestmixQueryEmptyValuesAs is offered, and the choice is bound by name.
        form.AddFieldEnumLookup(
                BestmixToken.Field_ApplicationSetting_QueryEmptyValues,
                x => x.BestmixQueryEmptyValuesAsName,
                BestmixQueryEmptyValuesAs.GetAll(),
                UpdateBestmixQueryEmptyValuesAsName,
                DisplayWidth._300);

        // These checkboxes have no update callback. Each one is read-only while
        // AreDetailsScreenFromMainTabOpened is true, and that is checked again on every
        // evaluation.
        form.AddFieldCheckBox(BestmixToken.Field_UseAssignedIngredients, x => x.UseAssignedIngredients)
            .WithDynamicIsReadOnly(() => AreDetailsScreenFromMainTabOpened);

        form.AddFieldCheckBox(BestmixApplicationSettingKey.RemoveFormulaMaterialsWithoutPermission.TranslateToken, x => x.RemoveFormulaMaterialsWithoutPermission)
            .WithDynamicIsReadOnly(() => AreDetailsScreenFromMainTabOpened);

        form.AddFieldCheckBox(BestmixApplicationSettingKey.CheckRightsUponRemovingPrices.TranslateToken, x => x.CheckRightsUponRemovingPrices)
            .WithDynamicIsReadOnly(() => AreDetailsScreenFromMainTabOpened);

        form.AddFieldCheckBox(BestmixApplicationSettingKey.ApplyLowerUpperLimitInOptimization.TranslateToken, x => x.ApplyLowerUpperLimitInOptimization)
            .WithDynamicIsReadOnly(() => AreDetailsScreenFromMainTabOpened);

        form.AddFieldCheckBox(BestmixApplicationSettingKey.SaveMainConstraintsWithSubrecipe.TranslateToken, x => x.SaveMainConstraintsWithSubrecipe)
            .WithDynamicIsReadOnly(() => AreDetailsScreenFromMainTabOpened);

        // Unlike the checkboxes above it, this one is never made read-only.
        form.AddFieldCheckBox(BestmixApplicationSettingKey.ExportToWordInNonCompatibilityMode.TranslateToken, x => x.ExportInNonCompatibilityMode);

        // Binding the entity comes after all fields are registered, so every field reads its value
        // from WorkingCopy.
        form.Entity = WorkingCopy;

        return form;
    }
}
