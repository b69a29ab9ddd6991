/*
 * Loads, edits and saves this dialog's decimal-precision user settings, and applies local
 * settings, interface language, data language and the price, constraint and swing saving choices.
 * Each decimal setting is read from the user settings store, falling back to a default when the
 * key is missing, then bound to a numeric spin field in a form context and written back under the
 * same key. Interface language changes take effect at once: translations are fetched, a new token
 * provider is installed, labels are replaced and events are published. Data language changes only
 * set RefetchAllCache in ApplyChangeDataLanguage, and PushChangedDataLanguageToFrontend acts on
 * that flag later, so the two must run in that order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Common
{
	public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
	{
        #region Decimal Settings
        /// <summary>
        /// A null value means the key was never stored, so a default is used. Composition and
        /// consumption precision default to 4 and prices and coefficients to 2. A stored value of
        /// "3" yields 3.
        /// </summary>
        private void InitializeDecimalUserSettings()
        {
            var recipeDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            RecipeCompositionDecimals = recipeDecimals == null ? 4 : recipeDecimals.FromJson<int>();

            var rationDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_CompositionDecimals.Name);
            RationCompositionDecimals = rationDecimals == null ? 4 : rationDecimals.FromJson<int>();

            var productionOrderDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name);
            ProductionOrderCompositionDecimals = productionOrderDecimals == null ? 4 : productionOrderDecimals.FromJson<int>();

            var consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            MultiblendConsumptionDecimals = consumptionDecimals == null ? 4 : consumptionDecimals.FromJson<int>();

            var priceDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            PricesDecimals = priceDecimals == null ? 2 : priceDecimals.FromJson<int>();

            var coeffDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_CoefficientValuesDecimals.Name);
            CoefficientValuesDecimals = coeffDecimals == null ? 2 : coeffDecimals.FromJson<int>();
        }

        /// <summary>
        /// Builds the form for the decimal properties. Every spin shares the same width,
        /// indentation and numeric arguments, including the upper limit MaxDecimals.
        /// </summary>
        private void CreateDecimalSettingsFormContext()
        {
            const int MaxDecimals = 8;
            const DisplayWidth SpinWidth = DisplayWidth.Width150;
            const int Indentation = 25;

            var fc = new NorrorelFormContext2<EditUserSettingsDialogViewModel>(this);

            fc.AddFieldTitle(BestmixToken.UiLabel_DecimalSettings);
            fc.AddFieldLabel(BestmixToken.UiLabel_SetNumberOfDecimals);

            fc.AddFieldNumericSpin(BestmixToken.UiLabel_RecipeComposition, x => x.RecipeCompositionDecimals,
                SpinWidth, false, 0, MaxDecimals, 1, true).WithIndentation(Indentation);

            // The ration field is added only when the feature is visible. ApplyDecimalUserSettings
            // still writes RationCompositionDecimals either way, as loaded or as defaulted.
            if (RationFeatureVisible)
            {
                fc.AddFieldNumericSpin(BestmixToken.UiLabel_RationComposition, x => x.RationCompositionDecimals,
                    SpinWidth, false, 0, MaxDecimals, 1, true).WithIndentation(Indentation);
            }

            fc.AddFieldNumericSpin(BestmixToken.UiLabel_ConsumptionValues, x => x.MultiblendConsumptionDecimals,
                SpinWidth, false, 0, MaxDecimals, 1, true).WithIndentation(Indentation);

            // The production order field appears only with the Procision feature. Otherwise the
            // loaded value is saved back unchanged.
            if (Permissions.HasFeature(BestmixFeature.Procision))
            {
                fc.AddFieldNumericSpin(BestmixToken.UiLabel_ProductionOrderComposition, x => x.ProductionOrderCompositionDecimals,
                    SpinWidth, false, 0, MaxDecimals, 1, true).WithIndentation(Indentation);
            }

            fc.AddFieldNumericSpin(BestmixToken.UiLabel_Prices, x => x.PricesDecimals,
                SpinWidth, false, 0, MaxDecimals, 1, true).WithIndentation(Indentation);

            fc.AddFieldNumericSpin(BestmixToken.UILabel_CoefficientValues, x => x.CoefficientValuesDecimals,
                SpinWidth, false, 0, MaxDecimals, 1, true).WithIndentation(Indentation);

            // The form is assigned only after every field has been added.
            DecimalSettingsFormContext = fc;
        }

        /// <summary>
        /// Writes all six values under the keys InitializeDecimalUserSettings reads, whether or not
        /// their fields were shown. A hidden setting that was never stored is therefore saved with
        /// its default.
        /// </summary>
        private void ApplyDecimalUserSettings()
        {
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name,
                        RecipeCompositionDecimals.ToJson(), false);

            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRation_CompositionDecimals.Name,
                        RationCompositionDecimals.ToJson(), false);

            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name,
                        MultiblendConsumptionDecimals.ToJson(), false);

            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name,
                        ProductionOrderCompositionDecimals.ToJson(), false);

            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name,
                        PricesDecimals.ToJson(), false);

            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsGeneral_CoefficientValuesDecimals.Name,
                        CoefficientValuesDecimals.ToJson(), false);
        }
        #endregion

        #region Changes
        public async Task ApplyLocalSettingsChanges()
        {
            // The busy indicator lasts until the using block ends, covering the awaited publish.
            using (new BusyIndicator(null, this))
            {
                // The CNCPS settings event is published only when the license key changed. The key
                // is copied onto LocalSettings before publishing, so handlers see the new value.
                if (LocalSettingsEdit.AMTSLicenseKey != LocalSettings.AMTSLicenseKey)
                {
                    LocalSettings.AMTSLicenseKey = LocalSettingsEdit.AMTSLicenseKey;

                    await EventAggregator.PublishAsync(UserSettingKey.LocalSettings_CNCPSSettings.Name,
                        a => UiThreadInvoker.Invoke(a));
                }

                // Copies the remaining edited local settings. This runs whether or not the key
                // changed.
                LocalSettings.OverwriteFrom(LocalSettingsEdit);
            }
        }

        #region Change Interface Language
        /// <summary>
        /// Static, so it is shared by every instance of the dialog.
        /// </summary>
        protected static Task GetAllLanguagesTask { get; set; }

        /// <summary>
        /// Fetches the languages for the current application name and domain into the shared
        /// AllLanguages.
        /// </summary>
        private static async Task GetAllLanguages()
        {
            AllLanguages = await ApplicationServices.TranslationapiClient.GetAllLanguages(NorrorelApplication.CurrentApplication.Name,
                                NorrorelApplication.CurrentApplication.Domain.Name);

            // In external scope, one language code is removed from the list.
            if (NorrorelApplication.CurrentApplication.IsExternalScope == true)
            {
                AllLanguages = AllLanguages.Where(language => language.Code != "nt-NT").ToList();
            }
        }

        public string InterfaceLanguageToolTip => BestmixToken.UiLabel_SelectionChangeNotPossible;

        /// <summary>
        /// Does nothing when no UI language is selected or the edited code equals the current one.
        /// </summary>
        protected async Task ApplyChangeInterfaceLanguage()
        {
            if (CurrentUiLanguage == null)
            {
                return;
            }

            if (WdsEdit.InterfaceLanguageCode != Wds.InterfaceLanguageCode)
            {
                // The code is stored before the translations are awaited.
                Wds.InterfaceLanguageCode = WdsEdit.InterfaceLanguageCode;
                var translations = await ApplicationServices.TranslationapiClient.GetTranslations(NorrorelApplication.CurrentApplication.Name,
                    NorrorelApplication.CurrentApplication.Domain.Name,
                    CurrentUiLanguage.Code);

                var dictionary = new Dictionary<string, string>();
                foreach (var translation in translations)
                {
                    // Indexer assignment lets a later entry with a repeated TokenCode overwrite an
                    // earlier one instead of throwing. Each token gets two entries: its value, and
                    // its tooltip under the suffixed key.
                    dictionary[translation.TokenCode] = translation.Value;
                    dictionary[translation.TokenCode + NorrorelTranslateToken.TooltipSuffix] = translation.Tooltip;
                }

                // The new provider is installed before labels are replaced and the language events
                // are published.
                NorrorelTranslateToken.InitializeForTranslationProvider(
                            new Norrorel.Framework.Translations.MemoryTranslationProvider(dictionary), CurrentUiLanguage);

                var labelsHelper = new ReplaceLabelsAndImagesHelper(Permissions);
                labelsHelper.Replace();

                await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.CurrentInterfaceLanguageCode,
                            a => UiThreadInvoker.Invoke(a));

                await EventAggregator.PublishAsync(new UiLanguageChanged(), a => UiThreadInvoker.Invoke(a));
            }
        }
        #endregion

        #region Change Data Language
        /// <summary>
        /// Detects a change by comparing DataLanguage but copies DataLanguageId. Nothing is
        /// reloaded here; it only sets the flag that PushChangedDataLanguageToFrontend checks.
        /// </summary>
        protected void ApplyChangeDataLanguage()
        {
            if (CurrentDataLanguage == null)
            {
                return;
            }

            if (WdsEdit.DataLanguage != Wds.DataLanguage)
            {
                Wds.DataLanguageId = WdsEdit.DataLanguageId;
                RefetchAllCache = true;
            }
        }

        public async Task PushChangedDataLanguageToFrontend()
        {
            // Runs only after ApplyChangeDataLanguage has detected a change in this dialog. This
            // method does not clear the flag.
            if (RefetchAllCache == true)
            {
                using (new WaitCursor().CreateWaitCursor())
                {
                    // BusyRefetchingCache stays true through the cache refetch and the language-id
                    // event. It is then cleared and its own event is published.
                    Wds.BusyRefetchingCache = true;
                    await ApiClient.RefetchAllCache();

                    await EventAggregator.PublishAsync(NorrorelWorkingDatasetKey.CurrentDataLanguageId,
                            a => UiThreadInvoker.Invoke(a));
                    Wds.BusyRefetchingCache = false;

                    await EventAggregator.PublishAsync(BestmixWorkingDatasetKey.BusyRefetchingCache,
                            a => UiThreadInvoker.Invoke(a));

                    // Ingredient filtering flags for the current site are recomputed last, after
                    // the cache has been refetched.
                    await IngredientSiteAvailabilityHelper.SetIngredientFlagsForFiltering(Wds.SiteId, this);
                }
            }
        }
        #endregion

        #region Change Project User Settings

        protected void ApplyChangedPriceUserSettings()
        {
            // A null selection leaves the stored setting untouched. Otherwise the selection's Name
            // is stored as JSON. The constraint and swing methods below follow the same rule.
            if (PriceSaving != null)
            {
                UserSettingsService.Data.SetValueForKey(UserSettingKey.IngredientPriceSaving.Name,
                    PriceSaving.Name.ToJson(), false);
            }
        }
        protected void ApplyChangedConstraintUserSettings()
        {
            if (ConstraintSaving != null)
            {
                UserSettingsService.Data.SetValueForKey(UserSettingKey.ConstraintSaving.Name,
                    ConstraintSaving.Name.ToJson(), false);
            }
        }
        protected void ApplyChangedSwingUserSettings()
        {
            if (SwingSaving != null)
            {
                UserSettingsService.Data.SetValueForKey(UserSettingKey.SwingSaving.Name,
                    SwingSaving.Name.ToJson(), false);
            }
        }
        #endregion
        #endregion
    }
}
