/*
 * Edits the export side of a configuration's settings, mainly while the form is hosted inside a
 * wizard. Choosing an export file layout writes the layout name into both the import and export
 * layout settings, refreshes the layout flags, sets a default language or clears it, and adds or
 * removes the parameter selection page. Toggling site or customer analysis-value export adds or
 * removes a matching selection page. It also keeps the SaveConfigurationPlugin's list of
 * selections in page order. Other members pick the allowed layouts per configuration type, handle
 * currency and weight-unit changes, run export validation and build the info dialog listing
 * file-name placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// Builds the unit system lookup from all unit systems, showing only readable ones through
        /// the filter. Choices are stored by SetSettingsForeignKey under UnitSystemId. Inside a
        /// wizard the field can't be cleared, so a value is also seeded when none exists yet.
        /// </summary>
        private async Task AddExportUnitSystemLookupField(NorrorelFormContext<Configuration> ctx)
        {
            var unitSystemsThatCanBeRead = await ApiClient.GetListObjects<ListUnitSystem>();
            var filter = new NorrorelFilter<ListUnitSystem>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_UnitSystem, x => x.Settings.UnitSystem,
                    unitSystemsThatCanBeRead, filter, null,
                    async o => await SetSettingsForeignKey(o,
                        nameof(Domain.DomainObjects.Configuration.Settings.UnitSystemId)))
                .WithAllowNullInput(!IsOpenedFromWizard)
                .WithHideClear(IsOpenedFromWizard);

            // A clearable field outside the wizard may stay empty. In the wizard an empty unit
            // system is filled from _wds.UnitSystemId through the settings-blob API function,
            // because the user has no way to leave it empty there.
            if (IsOpenedFromWizard && !Entity.Settings.UnitSystemId.HasValue)
            {
                await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity,
                    new FunctionArgument()
                        .WithString(nameof(ConfigurationSettings.UnitSystemId))
                        .WithInt(_wds.UnitSystemId));
            }
        }


        /// <summary>
        /// Applies a newly selected file layout. The steps run in order: wizard page sync, storing
        /// the layout, flag notifications, language handling, the parent edit view model callback,
        /// and finally clearing the export target that doesn't fit the layout.
        /// </summary>
        private async Task SetExportFileLayout(string fileLayoutName)
        {
            // Without a settings blob there is nowhere to store the layout, so the method returns
            // before any wizard page is touched.
            if (Entity.Settings is null)
            {
                return;
            }

            // Only export-recipe configurations shown in a wizard page get the parameter selection
            // page, and only for the JSON layout. Both branches check HasPage first, so choosing
            // the same layout twice doesn't register or unregister the page again.
            if (_parentViewModel is IWizardPageViewModel wizardPageViewModel &&
                Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
            {
                // if the selected export File layout is not json and the wizard has the SelectWithListControlViewModel<ListParameter> page, then unregister it.
                if (fileLayoutName != BestmixImportExportFileLayoutType.BestmixJSON.Name &&
                    wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<ListParameter>>())
                {
                    await wizardPageViewModel.Wizard.UnregisterPage<SelectWithListControlViewModel<ListParameter>>();
                }
                // if the selected export File layout is json and the wizard doesn't has the SelectWithListControlViewModel<ListParameter> page, then register it.
                else if (fileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name &&
                         !wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<ListParameter>>())
                {
                    // Only readable parameters are offered. The page is bound to
                    // ConfigurationObjectIndex.Index2 and inserted at wizard position 4, which is
                    // later used as the anchor for the site and customer pages.
                    var listParameters = (await ApiClient.GetListObjects<ListParameter>()).Where(x => x.HasReadPermission).ToList();
                    var page = new SelectWithListControlViewModel<ListParameter>(_sharedState,
                        ConfigurationObjectIndex.Index2, EntityPermission.Update, true, listParameters);
                    await wizardPageViewModel.Wizard.RegisterPage(page, 4);
                }
            }

            // The same name is stored as the import layout and then as the export layout. Each
            // write is followed by notifications for the flags computed from it, so bindings
            // re-read the flags only after the stored value has changed.
            await SetSettingsEnum(fileLayoutName, nameof(ConfigurationSettings.ImportFileLayoutName));
            NotifyOfPropertyChange(() => IsExpLayout);
            NotifyOfPropertyChange(() => IsXmlLayout);
            NotifyOfPropertyChange(() => IsXF1Layout);
            NotifyOfPropertyChange(() => IsCSVLayout);
            NotifyOfPropertyChange(() => ShowExportLanguage);


            await SetSettingsEnum(fileLayoutName, nameof(ConfigurationSettings.ExportFileLayoutName));
            NotifyOfPropertyChange(() => IsXF1ExportLayout);
            NotifyOfPropertyChange(() => IsExportCSVLayout);
            NotifyOfPropertyChange(() => IsJsonExportLayout);
            NotifyOfPropertyChange(() => IsBestmixConnectLayout);
            NotifyOfPropertyChange(() => IsNotBestmixConnectLayout);

            // ShowExportLanguage is read after the layout was stored, so it reflects the new
            // layout. An existing language is kept while the layout still shows it. A missing one
            // defaults to _wds.DataLanguageId, and a layout that hides the language clears it by
            // passing null.
            if (ShowExportLanguage)
            {
                if (Entity.Settings.LanguageId is null)
                {
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity,
                        new FunctionArgument()
                            .WithString(nameof(ConfigurationSettings.LanguageId))
                            .WithInt(_wds.DataLanguageId));
                }
            }
            else
            {
                await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity,
                    new FunctionArgument()
                        .WithString(nameof(ConfigurationSettings.LanguageId))
                        .WithInt(null));
            }
            
            // Runs after the settings are updated, so the parent edit view model sees the new
            // layout when it adjusts its own pages.
            if (_parentViewModel is ConfigurationEditViewModel cevm)
            {
                // ensure extra wizard page is added or removed.
                await cevm.ExportFileLayoutChanged();
            }

            // The export file and the endpoint code exclude each other. A BestmixConnect layout
            // drops the file path, and any other layout drops the endpoint code. Both are set
            // directly on Settings, not through the API function used above.
            if (BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(fileLayoutName))
            {
                Entity.Settings.ExportFile = null;
            }
            else
            {
                Entity.Settings.EndpointCode = null;
            }
            

        }

        /// <summary>
        /// Handles the site or customer analysis-values checkbox for TListObject being ListSite or
        /// ListCustomer. For any other type no type branch runs, so only the generic add or remove
        /// step runs, with index Main, page position 0, an empty domain type and an empty security
        /// property, followed by FlagIsDirty.
        /// </summary>
        private async Task OnIsExportAnalysisValuesSelected<TListObject>(bool isSelected)
            where TListObject : class, IListObject, new()
        {
            var index = ConfigurationObjectIndex.Main;
            var pageIndex = 0;
            var domainType = new NorrorelDomainType();
            var securityPropName = "";
            if (typeof(TListObject) == typeof(ListSite))
            {
                ShowSiteAnalysisValuesExport = isSelected;
                domainType = BestmixDomainType.IngredientSiteOverlay;
                securityPropName = nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId);

                // Unchecking also empties the site ids in ObjectCollection3 and the export name,
                // so a hidden selection isn't kept in the entity.
                if (!isSelected)
                {
                    Entity.Selections.ObjectCollection3.EntityIds.Clear();
                    Entity.Settings.SiteAnalysisValuesName = string.Empty;
                }
            }

            if (typeof(TListObject) == typeof(ListCustomer))
            {
                ShowCustomerAnalysisValuesExport = isSelected;
                domainType = BestmixDomainType.IngredientCustomerOverlay;
                securityPropName = nameof(Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId.CustomerId);
                if (!isSelected)
                {
                    // Same clean-up for customers, which use ObjectCollection4 and the customer
                    // export name.
                    Entity.Selections.ObjectCollection4.EntityIds.Clear();
                    Entity.Settings.CustomerAnalysisValuesName = string.Empty;
                }
            }

            // Outside a wizard the edit view model refreshes its selection form. GridVisible3
            // belongs to sites and GridVisible4 to customers, matching ObjectCollection3 and
            // ObjectCollection4.
            if (ParentViewModel is ConfigurationEditViewModel vm)
            {
                if (typeof(TListObject) == typeof(ListSite))
                {
                    vm.RefreshFormSelectionsFormContext();
                    vm.NotifyOfPropertyChange(nameof(vm.GridVisible3));
                }

                if (typeof(TListObject) == typeof(ListCustomer))
                {
                    vm.RefreshFormSelectionsFormContext();
                    vm.NotifyOfPropertyChange(nameof(vm.GridVisible4));
                }
            }


            // The site page goes right after the parameter page, and the customer page goes after
            // the site page if it exists, otherwise after the parameter page. For example, with
            // the parameter page at 4 the site page gets 5 and the customer page 6, or 5 when
            // there is no site page. PageIndex is read directly, so the anchor page must already
            // be registered.
            if (_parentViewModel is IWizardPageViewModel wizardPageViewModel)
            {
                if (typeof(TListObject) == typeof(ListSite))
                {
                    index = ConfigurationObjectIndex.Index3;
                    var page = wizardPageViewModel.Wizard.GetPage<SelectWithListControlViewModel<ListParameter>>();
                    pageIndex = page.PageIndex + 1;
                }

                if (typeof(TListObject) == typeof(ListCustomer))
                {
                    index = ConfigurationObjectIndex.Index4;
                    // If the site analysis values export is selected, the page index should be the next page after the site page. Otherwise, it should be the next page after the parameter page.

                    if (wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<ListSite>>())
                    {
                        var page = wizardPageViewModel.Wizard.GetPage<SelectWithListControlViewModel<ListSite>>();
                        pageIndex = page.PageIndex + 1;
                    }
                    else
                    {
                        var page = wizardPageViewModel.Wizard.GetPage<SelectWithListControlViewModel<ListParameter>>();
                        pageIndex = page.PageIndex + 1;
                    }
                }

                // Adding only when the page is absent and removing only when it is present makes
                // repeated toggles with the same value no-ops for the wizard. Objects are limited
                // to readable ones with Id other than -1, then filtered by the permission rule for
                // the domain type and security property chosen above.
                if (isSelected && !wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<TListObject>>())
                {
                    // read objects
                    var objects = (await ApiClient.GetListObjects<TListObject>())
                        .Where(x => x.HasReadPermission &&
                                    x.Id != -1)
                        .ToList();

                    // apply security filter
                    var filtered =
                        Permissions.FilterForGivenDomainTypeSecurityProperty(objects, domainType, securityPropName);

                    // create page
                    var page = new SelectWithListControlViewModel<TListObject>(_sharedState, index,
                        EntityPermission.Update, true,
                        filtered);

                    if (wizardPageViewModel.Wizard is IWizardContext wizardContext)
                    {
                        // The plugin is updated before RegisterPage, using the same pageIndex the
                        // page will get, so the selection lands in page order.
                        AddToSaveConfigurationPlugin(wizardContext, page, pageIndex);
                    }

                    await wizardPageViewModel.Wizard.RegisterPage(page, pageIndex);
                }
                else if (!isSelected && wizardPageViewModel.Wizard.HasPage<SelectWithListControlViewModel<TListObject>>())
                {
                    if (wizardPageViewModel.Wizard is IWizardContext wizardContext)
                    {
                        // The plugin entry is removed before UnregisterPage, because
                        // RemoveFromSaveConfigurationPlugin finds the page instance through
                        // GetPage, which needs it still registered.
                        RemoveFromSaveConfigurationPlugin<SelectWithListControlViewModel<TListObject>>(wizardContext);
                    }

                    await wizardPageViewModel.Wizard.UnregisterPage<SelectWithListControlViewModel<TListObject>>();
                }
            }

            // Runs for both checking and unchecking, passing the new checkbox state.
            await FlagIsDirty(isSelected);
        }

        /// <summary>
        /// Inserts the selection before the first entry whose PageIndex is at least pageIndex, or
        /// appends it when there is none. Example: entries at 4 and 6 with pageIndex 5 give
        /// FindIndex 1, so the new entry lands between them. Without a SaveConfigurationPlugin
        /// nothing happens.
        /// </summary>
        private void AddToSaveConfigurationPlugin(IWizardContext wizardContext, IHasSelection hasSelection, int pageIndex)
        {
            var saveConfigurationPlugin = wizardContext.Plugins.OfType<SaveConfigurationPlugin>()
                .FirstOrDefault(x => x is not null);

            if (saveConfigurationPlugin is not null)
            {
                // add at the right index, so that the page is in the right order in the save configuration plugin, because the index is based on the page index, not the order of registration.
                var insertIndex = saveConfigurationPlugin.HasSelections.FindIndex(x => x.PageIndex >= pageIndex);

                if (insertIndex > -1)
                {
                    saveConfigurationPlugin.HasSelections.Insert(insertIndex, hasSelection);
                }
                else
                {
                    saveConfigurationPlugin.HasSelections.Add(hasSelection);
                }
            }
        }

        /// <summary>
        /// Removes the wizard's current page instance of type T from the plugin's selections.
        /// Nothing happens when the plugin is missing or the page doesn't implement IHasSelection.
        /// </summary>
        private void RemoveFromSaveConfigurationPlugin<T>(IWizardContext wizardContext) where T : class, IWizardPageViewModel
        {
            var page = wizardContext.GetPage<T>();
            var saveConfigurationPlugin = wizardContext.Plugins.OfType<SaveConfigurationPlugin>()
                .FirstOrDefault(x => x is not null);

            if (saveConfigurationPlugin is not null && page is IHasSelection hs)
            {
                saveConfigurationPlugin.HasSelections.Remove(hs);
            }
        }

        /// <summary>
        /// OnlyJson takes precedence over the configuration type. A null Entity or a type not
        /// listed below falls through to every export layout.
        /// </summary>
        private List<BestmixImportExportFileLayoutType> GetExportFileLayoutTypes()
        {
            if (OnlyJson)
            {
                return BestmixImportExportFileLayoutType.GetAllJson();
            }

            if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCoefficientSets.Name)
            {
                return BestmixImportExportFileLayoutType.GetExportCoefficientSets();
            }
            else if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
            {
                return BestmixImportExportFileLayoutType.GetExportIngredients();
            }
            else if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipePrices.Name)
            {
                return BestmixImportExportFileLayoutType.GetExportRecipePricelists();
            }
            else if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
            {
                return BestmixImportExportFileLayoutType.GetExportRecipes();
            }
            else if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name)
            {
                return BestmixImportExportFileLayoutType.GetExportIngredientPricelists();
            }
            else
            {
                return BestmixImportExportFileLayoutType.GetAllExport();
            }
        }

        /// <summary>
        /// Writes the path straight into the settings and then refreshes the working copy.
        /// </summary>
        private async Task ExportFileChanged(string arg)
        {
            Entity.Settings.ExportFile = arg;
            await UpdateWorkingCopy();
        }

        /// <summary>
        /// Stores the currency key, then raises a change for the ExportCurrency property on Entity.
        /// In a wizard, a currency that is now present clears the _exportCurrency field's failure
        /// reason. A cleared currency leaves any earlier failure reason in place.
        /// </summary>
        private async Task ExportCurrencyChanged(ListUnit arg)
        {
            await SetSettingsForeignKey(arg, nameof(Domain.DomainObjects.Configuration.Settings.ExportCurrencyId));
            Entity.NotifyOfPropertyChange(nameof(Domain.DomainObjects.Configuration.Settings.ExportCurrency));
            if (IsOpenedFromWizard && Entity.Settings.ExportCurrency is not null)
            {
                _exportCurrency.SetFailureReason(null);
            }
        }

        /// <summary>
        /// Same flow as the currency handler, for the price weight unit and the
        /// _exportPriceWeightUnit field.
        /// </summary>
        private async Task ExportPriceWeightUnitChanged(ListUnit arg)
        {
            await SetSettingsForeignKey(arg,
                nameof(Domain.DomainObjects.Configuration.Settings.ExportPriceWeightUnitId));
            Entity.NotifyOfPropertyChange(nameof(Domain.DomainObjects.Configuration.Settings.ExportPriceWeightUnit));
            if (IsOpenedFromWizard && Entity.Settings.ExportPriceWeightUnit is not null)
            {
                _exportPriceWeightUnit.SetFailureReason(null);
            }
        }

        /// <summary>
        /// Returns translate tokens for every export-settings problem the validator reports for the
        /// current entity and session.
        /// </summary>
        private IEnumerable<NorrorelTranslateToken> GetExportSettingsValidationErrors()
        {
            return ConfigurationValidator.ValidateBeforeExport(Entity, ClientContext.Session, true);
        }

        /// <summary>
        /// Builds the info-dialog command whose text lists the placeholders allowed in export file
        /// names. The list depends on the configuration type. For example, production orders add
        /// SiteCode, ProductCode and ProductSiteCode, and the final fallback lists both
        /// CustomerCode and SiteCode.
        /// </summary>
        private ICommand InfoCmd()
        {
            NorrorelTranslateToken text;

            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportReportDefinitions.Name ||
                Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportEquations.Name ||
                Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCoefficientSets.Name ||
                Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipePrices.Name ||
                Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationTemplates.Name ||
                Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCompendiumRules.Name ||
                Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportContracts.Name)
            {
                // These configuration types get the basic set: date, time, code, description, name
                // and Windows user.
                text = BestmixToken.UiLabel_DynamicPlaceholders.WithParams(
                    "\n\t%Date%\n\t%Time%\n\t%Code%\n\t%Description%\n\t%Name%\n\t%WindowsUser%");
            }
            else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name ||
                     Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportMultiblendProjects.Name ||
                     Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name ||
                     Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
            {
                // Project and ingredient exports add CustomerCode to the basic set.
                text = BestmixToken.UiLabel_DynamicPlaceholders.WithParams(
                    "\n\t%Date%\n\t%Time%\n\t%Code%\n\t%Description%\n\t%CustomerCode%\n\t%Name%\n\t%WindowsUser%");
            }
            else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportProductionOrders.Name)
            {
                text = BestmixToken.UiLabel_DynamicPlaceholders.WithParams(
                    "\n\t%Date%\n\t%Time%\n\t%Code%\n\t%Description%\n\t%SiteCode%\n\t%ProductCode%\n\t%ProductSiteCode%\n\t%Name%\n\t%WindowsUser%");
            }
            else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name)
            {
                // Ingredient price exports use the same basic set as the first group.
                text = BestmixToken.UiLabel_DynamicPlaceholders.WithParams(
                    "\n\t%Date%\n\t%Time%\n\t%Code%\n\t%Description%\n\t%Name%\n\t%WindowsUser%");
            }
            else
            {
                text = BestmixToken.UiLabel_DynamicPlaceholders.WithParams(
                    "\n\t%Date%\n\t%Time%\n\t%Code%\n\t%Description%\n\t%CustomerCode%\n\t%SiteCode%\n\t%Name%\n\t%WindowsUser%");
            }

            // Inside a wizard the dialog shows the wizard's own image from GetImage(). Otherwise
            // it uses the generic configuration image.
            return FieldInformationDialogViewModel.CreateDialogCommand(
                IsOpenedFromWizard ? GetImage() : BestmixImage.Configuration,
                BestmixToken.UiLabel_ExportFileInfoTitle,
                text, this);
        }
    }
}
