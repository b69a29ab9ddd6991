/*
 * Builds the CNCPS, ingredient, equation and product sections of the user settings dialog, and
 * writes several settings back to the user settings store. Each Create method first loads stored
 * values into bindable properties, from UserSettingsService.Data or, for the license, from
 * LocalSettingsEdit. It then builds a NorrorelFormContext bound to this view model and stores it
 * in a form property. Edits reach the view model through property setters, which notify only on a
 * real change, or through field callbacks that keep ids and selected list objects in step. The
 * Apply methods serialize the current property values to JSON and store each under its setting
 * key, so they write whatever the properties hold when they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Core;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Common
{
    public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// License key shown in the CNCPS form; the setter ignores values that are ordinally equal,
        /// so bindings see no redundant change notifications.
        /// </summary>
        public string CNCPSLicense
        {
            get => _cNCPSLicense;
            set
            {
                if (string.Equals(_cNCPSLicense, value, StringComparison.Ordinal)) return;
                _cNCPSLicense = value;
                OnPropertyChanged(nameof(CNCPSLicense));
            }
        }

        /// <summary>
        /// Copies the AMTS license key from LocalSettingsEdit into CNCPSLicense before building the
        /// form, so the text field opens with the current key; edits go back to LocalSettingsEdit
        /// through the field callback rather than through UserSettingsService.
        /// </summary>
        public void CreateRationCNCPSContext()
        {
            CNCPSLicense = LocalSettingsEdit.AMTSLicenseKey;
            var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
            context.AddFieldTitle(BestmixToken.Navigation_CNCPS);
            // The callback writes the new text into LocalSettingsEdit only when it differs from
            // the stored key; it does no asynchronous work and returns an already completed task.
            context.AddFieldText(BestmixToken.Field_License, e => e.CNCPSLicense, DisplayWidth.FieldWidth300, async (newValue) =>
            {
                if (newValue != LocalSettingsEdit.AMTSLicenseKey)
                {
                    LocalSettingsEdit.AMTSLicenseKey = newValue;
                }
                await Task.CompletedTask;
            });
            // Setting Entity to this view model is what the field lambdas such as e =>
            // e.CNCPSLicense read from and write to.
            context.Entity = this;
            context.LabelWidth = 250;
            RationCNCPSForm = context;
        }

        /// <summary>
        /// Stores the recipe and ration automatic evaluation and financial equation choices as JSON
        /// under four separate keys; each write is independent of the others, so their order does
        /// not matter.
        /// </summary>
        public void ApplyAutomaticEquationSettings()
        {
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name, RecipeAutomaticRunEvaluationEquation.ToJson(), false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name, RecipeAutomaticRunFinancialEquation.ToJson(), false);

            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name, RationAutomaticRunEvaluationEquation.ToJson(), false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name, RationAutomaticRunFinancialEquation.ToJson(), false);

        }

        /// <summary>
        /// Recipe and ration snapshot flags are saved by separate methods, each writing one JSON
        /// value under its own key.
        /// </summary>
        public void ApplyRecipeTakeAutomaticallySnapshotSettings()
        {
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_TakeAutomaticallySnapshot.Name, RecipeTakeSnapshoptAutomatically.ToJson(), false);
        }

        public void ApplyRationTakeAutomaticallySnapshotSettings()
        {
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRation_TakeAutomaticallySnapshot.Name, RationTakeSnapshoptAutomatically.ToJson(), false);
        }

        /// <summary>
        /// Holds the Name of a BestmixShowAnalysisValues entry rather than the entry itself; the
        /// enum lookup binds to this string.
        /// </summary>
        public string IngredientShowAnalysisValuesName
        {
            get => _ingredientShowAnalysisValuesName;
            set
            {
                if (string.Equals(_ingredientShowAnalysisValuesName, value, StringComparison.Ordinal)) return;
                _ingredientShowAnalysisValuesName = value;
                OnPropertyChanged(nameof(IngredientShowAnalysisValuesName));
            }
        }

        public void CreateIngredientShowAnalysisValueContext()
        {
            // If the stored lookup returns null, the choice falls back to the OnProductAndDm
            // entry's name.
            IngredientShowAnalysisValuesName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
            var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
            context.AddFieldTitle(BestmixToken.UiLabel_AnalysisValues);
            var showAnalysisValuesList = BestmixShowAnalysisValues.GetAll();
            context.AddFieldEnumLookup<EditUserSettingsDialogViewModel, BestmixShowAnalysisValues>(BestmixToken.UiLabel_ShowAnalysisValues, r => r.IngredientShowAnalysisValuesName, showAnalysisValuesList, IngredientShowAnalysisValuesChanged, DisplayWidth.FieldWidth150);
            context.Entity = this;
            IngredientShowAnalysisValueForm = context;
        }

        /// <summary>
        /// Maps the selected name back through GetByName, so a name that matches no
        /// BestmixShowAnalysisValues entry leaves the property null rather than holding unknown
        /// text.
        /// </summary>
        private async Task IngredientShowAnalysisValuesChanged(string arg)
        {
            await Task.CompletedTask;
            IngredientShowAnalysisValuesName = BestmixShowAnalysisValues.GetByName(arg)?.Name;
        }

        public bool SaveAnalysisSiteSpecific
        {
            get => _saveAnalysisSiteSpecific;
            set
            {
                if (_saveAnalysisSiteSpecific == value)
                    return;
                _saveAnalysisSiteSpecific = value;
                OnPropertyChanged(nameof(SaveAnalysisSiteSpecific));
            }
        }

        public bool SavePricesSiteSpecific
        {
            get => _savePricesSiteSpecific;
            set
            {
                if (_savePricesSiteSpecific == value)
                    return;
                _savePricesSiteSpecific = value;
                OnPropertyChanged(nameof(SavePricesSiteSpecific));
            }
        }

        public void CreateIngredientSaveAsIngredientContext()
        {
            // A null result from FromJson becomes false through GetValueOrDefault; the other
            // boolean settings in this file are read the same way.
            SaveAnalysisSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific.Name).FromJson<bool?>().GetValueOrDefault();
            SavePricesSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific.Name).FromJson<bool?>().GetValueOrDefault();
            var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
            context.AddFieldTitle(BestmixToken.UiLabel_SaveAsIngredient);
            context.AddFieldCheckBox(BestmixToken.Field_SaveAnalysisSiteSpecific, e => e.SaveAnalysisSiteSpecific);
            context.AddFieldCheckBox(BestmixToken.Field_SavePricesSiteSpecific, e => e.SavePricesSiteSpecific);
            context.Entity = this;
            IngredientSaveAsIngredientForm = context;
        }


        public bool EquationsAlwaysExcecute
        {
            get => _equationsAlwaysExcecute;
            set
            {
                if (_equationsAlwaysExcecute == value)
                    return;
                _equationsAlwaysExcecute = value;
                OnPropertyChanged(nameof(EquationsAlwaysExcecute));
            }

        }

        public bool ShowIntermediateScreen
        {
            get => _showIntermediateScreen;
            set
            {
                if (_showIntermediateScreen == value)
                    return;
                _showIntermediateScreen = value;
                OnPropertyChanged(nameof(ShowIntermediateScreen));
            }
        }

        /// <summary>
        /// Id of the alternative equation as read from settings; ChangeAlternativeEquationId keeps
        /// it in step with ListEquation.
        /// </summary>
        public int? AlternativeEquationId
        {
            get => _alternativeEquationId;
            set
            {
                if (Equals(_alternativeEquationId, value)) return;
                _alternativeEquationId = value;
                OnPropertyChanged(nameof(AlternativeEquationId));
            }
        }

        public ListEquation ListEquation
        {
            get => _listEquation;
            set
            {
                if (Equals(_listEquation, value)) return;
                _listEquation = value;
                OnPropertyChanged(nameof(ListEquation));
            }
        }

        /// <summary>
        /// Loads the three equation settings, then awaits the equation list from the API before
        /// building the form. Because the method is async void, callers regain control at the first
        /// await and cannot await it, and IngredientEquationsForm is assigned only once the list
        /// has arrived.
        /// </summary>
        public async void CreateIngredientEquationsContext()
        {

            EquationsAlwaysExcecute = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>().GetValueOrDefault();
            ShowIntermediateScreen = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsShowIntermediateScreen.Name).FromJson<bool?>().GetValueOrDefault();
            AlternativeEquationId = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name).FromJson<int?>();

            // This ingredient domain-type filter is handed to the lookup field below; the API
            // request itself is made without it.
            var equationFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, NorrorelFilterOperator.Equals, BestmixDomainType.Ingredient.Name);
            var listEquations = await ApiClient.GetListObjects<ListEquation>();
            // Selects the stored equation by id. Example: with stored id 12 and no returned
            // equation having id 12, ListEquation stays null while AlternativeEquationId keeps 12;
            // with no stored id, no equation matches.
            ListEquation = listEquations.FirstOrDefault(s => s.Id == AlternativeEquationId);

            var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
            context.AddFieldTitle(BestmixToken.UiLabel_Equations);
            context.AddFieldCheckBox(BestmixToken.Field_EquationsAlwaysExcecute, e => e.EquationsAlwaysExcecute);
            context.AddFieldCheckBox(BestmixToken.Field_ShowIntermediateScreen, e => e.ShowIntermediateScreen);
            context.AddFieldForeignKeyLookup<EditUserSettingsDialogViewModel, ListEquation>(null, this, BestmixToken.Field_AlternativeEquation, e => e.ListEquation, listEquations, equationFilter, null, ChangeAlternativeEquationId)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AlternativeEquation), BestmixToken.Field_AlternativeEquationDescription, this))
                .WithIsReadOnly(false)
                .WithShowFailureIndicator(false);
            context.Entity = this;
            IngredientEquationsForm = context;
        }

        /// <summary>
        /// Selection callback of the equation lookup: a null selection clears both the id and the
        /// object; otherwise both take the chosen equation's values.
        /// </summary>
        public Task ChangeAlternativeEquationId(ListEquation value)
        {
            AlternativeEquationId = value?.Id;
            ListEquation = value;
            return Task.CompletedTask;
        }

        public bool ApplySiteAvailabilityFilter
        {
            get => _applySiteAvailabilityFilter;
            set
            {
                if (_applySiteAvailabilityFilter == value)
                    return;
                _applySiteAvailabilityFilter = value;
                OnPropertyChanged(nameof(ApplySiteAvailabilityFilter));
            }
        }

        public bool UseNameSystems
        {
            get => _useNameSystems;
            set
            {
                if (_useNameSystems == value)
                    return;
                _useNameSystems = value;
                OnPropertyChanged(nameof(UseNameSystems));
            }
        }

        /// <summary>
        /// Both filter check boxes become read-only while AreDetailScreensOrIngredientOverviewOpen
        /// is true. The condition is passed as a lambda, so its current value is used rather than a
        /// value captured when the form is built.
        /// </summary>
        public void CreateIngredientFilterContext()
        {
            ApplySiteAvailabilityFilter = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ApplySiteAvailabilityFilter.Name).FromJson<bool?>().GetValueOrDefault();
            UseNameSystems = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_UseNameSystems.Name).FromJson<bool?>().GetValueOrDefault();
            var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
            context.AddFieldTitle(BestmixToken.UiLabel_IngredientFilter);
            context.AddFieldCheckBox(BestmixToken.Field_SiteAvailabilityFilter, fld => fld.ApplySiteAvailabilityFilter)
                .WithDynamicIsReadOnly(() => AreDetailScreensOrIngredientOverviewOpen)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_SiteAvailabilityFilter), BestmixToken.UiLabel_IngredientSiteAvailabilityFilter_Info, this));
            context.AddFieldCheckBox(BestmixToken.Field_UseNameSystems, fld => fld.UseNameSystems)
                .WithDynamicIsReadOnly(() => AreDetailScreensOrIngredientOverviewOpen)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_UseNameSystems), BestmixToken.UiLabel_UseNameSystems_Info, this));
            context.Entity = this;
            IngredientFilterForm = context;
        }
        public void ApplyChangeProductCompositionView()
        {
            // The toggle view is cast to int before serializing, so the setting is stored as its
            // numeric value.
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsProduct_CompositionToggleView.Name, ((int)ProductCompositionToggleView).ToJson(), false);
        }

        public int? ProductTagFolderId
        {
            get => _productTagFolderId;
            set
            {
                if (Equals(_productTagFolderId, value)) return;
                _productTagFolderId = value;
                OnPropertyChanged(nameof(ProductTagFolderId));
            }
        }

        public ListFolder ProductTagFolder
        {
            get => _productTagFolder;
            set
            {
                if (Equals(_productTagFolder, value)) return;
                _productTagFolder = value;
                OnPropertyChanged(nameof(ProductTagFolder));
            }
        }

        /// <summary>
        /// Loads the default tag folder id, fetches the folders for the Tag domain type, keeps only
        /// those the user may create tags in, then builds the tag folder lookup and assigns
        /// ProductTagFormContext.
        /// </summary>
        private async Task CreateProductFormContext()
        {
            ProductTagFolderId = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name).FromJson<int?>();
            // The function permission only decides whether the lookup field is visible; the stored
            // id is loaded either way and is written back by ApplyChangeProductUserSettings.
            var hasFunctionalPermission = Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Product_DefaultTagFolder, false);

            var ctx = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
            var filter = new ApiFilter { { "DomainTypeName", BestmixDomainType.Tag.Name } };

            var listTagFolders = await ApiClient.GetListObjects<ListFolder>(filter);
            List<ListFolder> tagFolders = new List<ListFolder>();
            foreach (var listFolder in listTagFolders)
            {
                // A folder is offered only if the user has Create data permission on Tag for that
                // folder, passing its id as a string for the FolderId security property.
                if (Permissions.HasDataPermissionForGivenDomainTypeAndSecurityProperty(BestmixDomainType.Tag, "FolderId", listFolder.Id.ToString(), EntityPermission.Create))
                    tagFolders.Add(listFolder);
            }

            // The selection is looked up in the permitted list only. Example: stored id 7, folders
            // 3 and 7 returned, Create permission only on 3; ProductTagFolder is then null while
            // ProductTagFolderId stays 7, so ApplyChangeProductUserSettings writes 7 back unless
            // the user picks a folder.
            ProductTagFolder = tagFolders.FirstOrDefault(x => x.Id == ProductTagFolderId);


            ctx.AddFieldTitle(NorrorelTranslateToken.Tags);
            ctx.AddFieldForeignKeyLookup<EditUserSettingsDialogViewModel, ListFolder>(null, this, BestmixToken.Field_DefaultTagFolder, fld => fld.ProductTagFolder, tagFolders, null, null, x =>
            {
                // Only the id is set in this callback; a null selection clears it.
                ProductTagFolderId = x?.Id;
                return Task.CompletedTask;
            })
                .WithIsVisible(hasFunctionalPermission);
            ctx.Entity = this;
            ctx.LabelWidth = 250;
            ProductTagFormContext = ctx;
        }

        public void ApplyChangeProductUserSettings()
        {
            // Writes whatever id the property holds, including a stored id that the filtered
            // lookup could not show.
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name, ProductTagFolderId.ToJson(), false);
        }
    }
}
