/*
 * Builds the settings-tab form fields for three kinds of import configuration: production orders,
 * stock lists and forecast lists. Each builder loads list objects through ApiClient. It narrows
 * folders to one domain type and to those the user can read, then adds checkboxes and foreign-key
 * lookups to the form context. Most dependent fields are indented and shown only while CreateNew
 * is true. Lookup selections are written back through SetSettingsForeignKey or SetSettingsEnum,
 * and checkbox edits go to handlers such as CreateNewChanged or FlagIsDirty. MergeForecastInRecipe
 * and OnUpdateParamsEdited keep dependent settings consistent when a checkbox changes.
 */
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using DomainTypes = Bestmix.Domain.DomainTypes;
using TranslateTokens = Bestmix.Domain.TranslateTokens;
using BestmixEnums = Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Frontend.ViewModels.Builders;
namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Adds the production-order import fields. Before any field is added, it clears stored folder
    /// or template references that are not in the permission-filtered lists, so the lookups never
    /// open on an item the user cannot read.
    /// </summary>
    private async Task
        AddFieldsToSettingsTabForImportProductionOrdersConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        // All folders are fetched, then kept only where DomainTypeName equals the production-order
        // type's Name.
        var allListFolders = await ApiClient.GetListObjects<ListFolder>();
        allListFolders = allListFolders.Where(x =>
            x.DomainTypeName == DomainTypes.BestmixDomainType.ProductionOrder.Name).ToList();
        // Narrows the folders further to those whose FolderId the user may read for the
        // ProductionOrder domain type. The result is both the lookup's item source and the basis
        // for the check below.
        var listFilteredProductionOrdersFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(
            allListFolders,
            DomainTypes.BestmixDomainType.ProductionOrder,
            nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId),
            EntityPermission.Read);

        // This filter goes to the folder lookup as its filter argument. It compares DomainTypeName
        // with EqualOrIsContaining against the nameof text of the production-order member.
        var filterForProductionOrder =
            new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
                NorrorelFilterOperator.EqualOrIsContaining,
                nameof(DomainTypes.BestmixDomainType.ProductionOrder));
        // Clears the stored folder id when the current folder is not in the readable list. The
        // inner null check skips the call when no id is set. For example, a null folder with a
        // null id leaves settings untouched.
        if (!listFilteredProductionOrdersFolders.Contains(Entity.Settings.ImportNewProductionOrderFolder))
            if (Entity.Settings.ImportNewProductionOrderFolderId is not null)
                await SetSettingsForeignKey(null, nameof(Settings.ImportNewProductionOrderFolderId));
        var allProductionOrdersTemplates = await ApiClient.GetListObjects<ListProductionOrderTemplate>();
        // Templates are checked against a "TemplateId" security property of the ProductionOrder
        // domain type, not against FolderId.
        var listFilteredProductionsOrdersTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(
            allProductionOrdersTemplates,
            DomainTypes.BestmixDomainType.ProductionOrder,
            "TemplateId",
            EntityPermission.Read);
        // Applies the same clearing rule to the template: an unreadable template with a non-null
        // id is reset to null.
        if (!listFilteredProductionsOrdersTemplates.Contains(Entity.Settings.ImportNewProductionOrderTemplate))
            if (Entity.Settings.ImportNewProductionOrderTemplateId is not null)
                await SetSettingsForeignKey(null, nameof(Settings.ImportNewProductionOrderTemplateId));
        ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_CreateNewProductionOrder,
            x => x.Settings.ImportCreateNew,
            CreateNewChanged);
        // The icon for the information dialog depends on whether the view was opened from the
        // wizard.
        var iconImage = IsOpenedFromWizard
            ? BestmixEnums.BestmixImage.ImportProductionOrder
            : BestmixEnums.BestmixImage.Configuration;
        // The visibility lambda is evaluated dynamically, so the field hides and shows as
        // CreateNew changes without rebuilding the form.
        ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_AutomaticallyAssignProductVersion,
                x => x.Settings.AutoAssignProductVersion)
            .WithDynamicIsVisible(() => CreateNew).WithIndentation(25)
            .WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(iconImage,
                    TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken
                        .UiLabel_AutomaticallyAssignProductVersion),
                    TranslateTokens.BestmixToken.Field_ApplicationSetting_DefaultProductVersionInformation,
                    this));
        // Folder lookup over the readable folders. Its required state follows FieldIsRequired, and
        // selecting an item also stores the folder id in settings.
        ctx.AddFieldForeignKeyLookup(null,
            this,
            TranslateTokens.BestmixToken.UiLabel_FolderForNewProductionOrders,
            x => x.Settings.ImportNewProductionOrderFolder,
            listFilteredProductionOrdersFolders,
            filterForProductionOrder,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.ImportNewProductionOrderFolderId)))
            .WithDynamicIsRequired(() => FieldIsRequired)
            .WithDynamicIsVisible(() => CreateNew).WithIndentation(25);
        // Template lookup, unlike the folder lookup, passes no extra filter, so it shows every
        // readable template.
        ctx.AddFieldForeignKeyLookup(null,
            this,
            TranslateTokens.BestmixToken.UiLabel_TemplateForNewProductionOrders,
            x => x.Settings.ImportNewProductionOrderTemplate,
            listFilteredProductionsOrdersTemplates,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.ImportNewProductionOrderTemplateId)))
            .WithDynamicIsRequired(() => FieldIsRequired)
            .WithDynamicIsVisible(() => CreateNew).WithIndentation(25);
    }

    /// <summary>
    /// When update-parameters is turned off, the delete-parameters option is disabled and its value
    /// is forced to false. ImportIngredients configurations are the exception: there the stored
    /// flag is kept. Example: false with ImportIngredients disables the option but leaves
    /// DeleteParameterValuesBeforeUpdate unchanged. The method is synchronous and returns a
    /// completed task.
    /// </summary>
    private Task OnUpdateParamsEdited(bool importUpdateParameter)
    {
        DeleteParametersIsEnabled = importUpdateParameter;
        if (importUpdateParameter == false && Entity.ConfigurationComposedTypeName !=
            BestmixEnums.BestmixConfigurationComposedType.ImportIngredients.Name)
            Entity.Settings.DeleteParameterValuesBeforeUpdate = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds the stock-list import fields: weight unit, create-new with its folder,
    /// delete-before-update and preview.
    /// </summary>
    private async Task AddFieldToSettingsTabForImportStockListConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        var allListUnits = await ApiClient.GetListObjects<ListUnit>();
        // Units are not pre-filtered. Instead, the lookup gets a filter that ANDs two conditions:
        // unit subtype is WeightUnit and HasReadPermission is true.
        List<INorrorelFilter> norrorelFilters = new List<INorrorelFilter>();
        norrorelFilters.Add(
            new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixEnums.BestmixUnitType.WeightUnit.Name));
        norrorelFilters.Add(new NorrorelFilter<ListUnit>(x => x.HasReadPermission, NorrorelFilterOperator.EqualOrIsContaining, true));
        var filterListWeightUnits = new NorrorelFilter<ListUnit>(NorrorelBooleanOperator.And, norrorelFilters.ToArray());
        // The weight unit is required only when the view is opened from the wizard. This value is
        // fixed when the form is built, not re-evaluated.
        ctx.AddFieldForeignKeyLookup(null,
            this,
            TranslateTokens.BestmixToken.UiLabel_StockUnitInFile,
            x => x.Settings.ImportWeightUnit,
            allListUnits,
            filterListWeightUnits,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.ImportWeightUnitId)))
            .WithIsRequired(IsOpenedFromWizard);
        ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_CreateNewStockList, x => x.Settings.ImportCreateNew,
            CreateNewChanged);
        // Folders are reduced to the Stocklist domain type and then to those the user can read, as
        // in the production-order builder. Unlike that builder, no stored folder is cleared here.
        var allListFolders = await ApiClient.GetListObjects<ListFolder>();
        allListFolders = allListFolders.Where(x => x.DomainTypeName == DomainTypes.BestmixDomainType.Stocklist.Name)
            .ToList();
        var listFilteredStocklistsFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(allListFolders,
            DomainTypes.BestmixDomainType.Stocklist,
            nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId),
            EntityPermission.Read);
        var filterForStocklist = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
            NorrorelFilterOperator.EqualOrIsContaining,
            nameof(DomainTypes.BestmixDomainType.Stocklist));
        // The folder's required state follows FieldIsRequiredWizard, not FieldIsRequired as in the
        // production-order builder.
        ctx.AddFieldForeignKeyLookup(null,
            this,
            TranslateTokens.BestmixToken.UiLabel_FolderForNewStockLists,
            x => x.Settings.ImportNewStockListFolder,
            listFilteredStocklistsFolders,
            filterForStocklist,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.ImportNewStockListFolderId)))
            .WithDynamicIsRequired(() => FieldIsRequiredWizard)
            .WithDynamicIsVisible(() => CreateNew).WithIndentation(25);

        // Edits to this checkbox only mark the entity dirty.
        ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_DeleteStockValuesBeforeUpdate,
            x => x.Settings.DeleteStockValuesBeforeUpdate, FlagIsDirty);
        // The preview checkbox routes to OnShowImportPreviewPageSelected instead of FlagIsDirty.
        ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_PreviewStock,
            x => x.Settings.ShowImportPreviewPage, OnShowImportPreviewPageSelected);
    }

    /// <summary>
    /// Adds the forecast-list import fields. The unit and folder fields follow the stock-list
    /// builder, but here the unit is always required. Two fields are added only conditionally: the
    /// forecast-on choice and the delete checkbox.
    /// </summary>
    private async Task AddFieldToSettingsTabForImportForecastListConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        var allListUnits = await ApiClient.GetListObjects<ListUnit>();
        List<INorrorelFilter> norrorelFilters = new List<INorrorelFilter>();
        norrorelFilters.Add(
            new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixEnums.BestmixUnitType.WeightUnit.Name));
        norrorelFilters.Add(new NorrorelFilter<ListUnit>(x => x.HasReadPermission, NorrorelFilterOperator.EqualOrIsContaining, true));
        var filterListWeightUnits = new NorrorelFilter<ListUnit>(NorrorelBooleanOperator.And, norrorelFilters.ToArray());
        ctx.AddFieldForeignKeyLookup(null,
            this,
            TranslateTokens.BestmixToken.UiLabel_ForeCastUnitInFile,
            x => x.Settings.ImportWeightUnit,
            allListUnits,
            filterListWeightUnits,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.ImportWeightUnitId)))
            .WithIsRequired(true);
        ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_CreateNewForecastList,
            x => x.Settings.ImportCreateNew,
            CreateNewChanged);

        // Folders are filtered to ForecastList and then by read permission on FolderId.
        var allListFolders = await ApiClient.GetListObjects<ListFolder>();
        allListFolders =
            allListFolders.Where(x => x.DomainTypeName == DomainTypes.BestmixDomainType.ForecastList.Name).ToList();
        var listFilteredForecastlistsFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(allListFolders,
            DomainTypes.BestmixDomainType.ForecastList,
            nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId),
            EntityPermission.Read);
        var filterForForecastlist = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
            NorrorelFilterOperator.EqualOrIsContaining,
            nameof(DomainTypes.BestmixDomainType.ForecastList));
        ctx.AddFieldForeignKeyLookup(null,
            this,
            TranslateTokens.BestmixToken.UiLabel_FolderForNewForecastLists,
            x => x.Settings.ImportNewForecastListFolder,
            listFilteredForecastlistsFolders,
            filterForForecastlist,
            additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Settings.ImportNewForecastListFolderId)))
            .WithDynamicIsRequired(() => FieldIsRequiredWizard)
            .WithDynamicIsVisible(() => CreateNew).WithIndentation(25);

        // The import-on choice exists only when recipe versions are enabled in app settings. Its
        // read-only state is evaluated dynamically, so MergeForecastInRecipe's notification can
        // lock or unlock it.
        if (_appSettings.UseRecipeVersions)
        {
            var forecastRecipeKeys = BestmixEnums.BestmixImportForecastOn.GetAll();
            ctx.AddFieldEnumLookup(TranslateTokens.BestmixToken.UiLabel_ImportForecastOn,
                    x => x.Settings.ImportForecastOnName,
                    forecastRecipeKeys,
                    selectedItemChanged: o => SetSettingsEnum(o, nameof(Settings.ImportForecastOnName)), displayWidth: DisplayWidth.Width300)
                .WithDynamicIsReadOnly(() => ImportForecastOnIsReadOnly);
        }

        // The delete-before-update checkbox is added only for users holding the delete-forecast
        // permission. Without it, the setting keeps whatever value it already has.
        if (HasDeleteForecastValuesPermission)
        {
            ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_DeleteForecastValuesBeforeUpdate,
                x => x.Settings.DeleteForecastValuesBeforeUpdate, FlagIsDirty);
        }

        var iconImageForeCast = IsOpenedFromWizard
            ? BestmixEnums.BestmixImage.ImportForecastList
            : BestmixEnums.BestmixImage.Configuration;
        // Toggling merge goes through MergeForecastInRecipe, which can overwrite
        // ImportForecastOnName.
        ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_MergeForecastInRecipse,
                x => x.Settings.MergeForecastsInRecipe, MergeForecastInRecipe)
            .WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(iconImageForeCast,
                    TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(TranslateTokens.BestmixToken
                        .UiLabel_MergeForecastInRecipse),
                    TranslateTokens.BestmixToken.Tooltip_MergeForecastsInRecipe,
                    this));
        ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.UiLabel_PreviewForecast,
            x => x.Settings.ShowImportPreviewPage, OnShowImportPreviewPageSelected);
    }

    /// <summary>
    /// Stores the merge flag. When the flag is true, it forces import-on to DefaultVersion; when
    /// false, the current choice is left as it is. It then raises the notifications and marks the
    /// entity dirty.
    /// </summary>
    private async Task MergeForecastInRecipe(bool arg)
    {
        Entity.Settings.MergeForecastsInRecipe = arg;
        if (arg) Entity.Settings.ImportForecastOnName = BestmixEnums.BestmixImportForecastOn.DefaultVersion.Name;

        // Raised after the value is set, so the import-on lookup re-reads
        // ImportForecastOnIsReadOnly against the new state.
        NotifyOfPropertyChange(() => ImportForecastOnIsReadOnly);
        Entity.NotifyOfPropertyChange(nameof(Entity.Settings.MergeForecastsInRecipe));
        await FlagIsDirty(arg);
    }
}
