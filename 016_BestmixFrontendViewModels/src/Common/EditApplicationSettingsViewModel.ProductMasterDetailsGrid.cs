/*
 * Builds the editors for three groups of application settings on the dialog's WorkingCopy: a
 * product master details grid, a multiblend form and an evaluation optimization form. The grid
 * holds one row per recipe template in ProductMasterDetailsSettingValues, either a clone of the
 * saved value or a fresh empty one. Each lookup callback writes the chosen id onto the row and
 * onto the matching WorkingCopy entry, and adds the row to WorkingCopy when no entry exists yet.
 * The grid's "set all" menu action reuses those same callbacks for every visible row. The
 * evaluation form links a checkbox to the visibility of a dimension lookup and clears the
 * dimension id when the box is unchecked.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Loads the lookup lists and fills the row collection before the grid context is created, so
    /// the DynamicItems delegate set later has rows to return.
    /// </summary>
    private async Task CreateProductMasterDetailsSettingsGridContext()
    {
        // Ordering by Id fixes the row order of the grid to the recipe template ids.
        IEnumerable<ListRecipeTemplate>  recipeTemplates       = (await ApiClient.GetListObjects<ListRecipeTemplate>()).OrderBy(t => t.Id);
        IList<ListProductMasterTemplate> productMasterTemplates = await ApiClient.GetListObjects<ListProductMasterTemplate>(new ApiFilter { { "HasReadPermission", "True" } });
        IList<ListFolder>                productMasterFolders  = await ApiClient.GetListObjects<ListFolder>(new ApiFilter { { "HasReadPermission", "True" }, { "DomainTypeName", BestmixDomainType.ProductMaster.Name } });
        // Only public configurations of composed type PostProcessing are loaded, and this one list
        // feeds both the main and the sub configuration columns.
        IList<ListConfiguration>         mainConfigs           = await ApiClient.GetListObjects<ListConfiguration>(new ApiFilter { { "HasReadPermission", "True" }, { "IsPublic", "True" }, { "ConfigurationComposedTypeName", "PostProcessing" } });

        // Pre-populate settings for all recipe templates (preserves existing values, adds new rows with empty setting values)
        foreach (ListRecipeTemplate rcpTemplate in recipeTemplates)
        {
            // This value serves first as a probe for its DomainKey, which is looked up in
            // WorkingCopy, and becomes a grid row only when no saved entry matches.
            ProductMasterDetailsSettingValue newValue = new() { RecipeTemplateId = rcpTemplate.Id };
            ProductMasterDetailsSettingValue? existing = WorkingCopy.ProductMasterDetailsSettings.SettingValues.GetByDomainKey(newValue.DomainKey);

            if (existing is not null)
            {
                // The clone keeps the grid row a separate object from WorkingCopy's entry, so
                // edits reach WorkingCopy only through the OnPmdSettings callbacks.
                ProductMasterDetailsSettingValues.Add(NorrorelCloner.Clone(existing));
            }
            else
            {
                // A fresh row is not placed in WorkingCopy here; a callback adds it the first time
                // one of its values is chosen.
                ProductMasterDetailsSettingValues.Add(newValue);
            }
        }

        ProductMasterDetailSettingsGridContext = new NorrorelGridContext<ProductMasterDetailsSettingValue>();
        ProductMasterDetailSettingsGridContext.AddFieldText(BestmixDomainType.RecipeTemplate.TranslateToken, x => x.RecipeTemplate.DescriptionOrNoDescription, false);
        // Null input and the clear button let a user empty a cell; the callback then receives null
        // and stores a null id.
        ProductMasterDetailSettingsGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, x => x.ProductMasterTemplate, productMasterTemplates, OnPmdSettingsPmTemplateChanged, false).WithAllowNullInput(true).ShowClearButton = true;
        ProductMasterDetailSettingsGridContext.AddFieldForeignKeyLookup(this, NorrorelTranslateToken.Field_Folder, x => x.ProductMasterFolder, productMasterFolders, OnPmdSettingsPmFolderChanged, false).WithAllowNullInput(true).ShowClearButton = true;
        ProductMasterDetailSettingsGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_ConfigAsMain, x => x.ConfigurationMain, mainConfigs, OnPmdSettingsConfigMainChanged, false).WithAllowNullInput(true).ShowClearButton = true;
        ProductMasterDetailSettingsGridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_ConfigAsSub, x => x.ConfigurationSub, mainConfigs, OnPmdSettingsConfigSubChanged, false).WithAllowNullInput(true).ShowClearButton = true;

        // A delegate is used rather than a fixed list, so the grid reads the collection each time
        // it asks for its items.
        ProductMasterDetailSettingsGridContext.DynamicItems = () => ProductMasterDetailsSettingValues;
        ProductMasterDetailSettingsGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditAppSettings_ProductMasterDetailSettings_GridLayout);
        NorrorelMenuItemGroupCollection contextMenuGroups = new();
        // The "set all" button runs only when CanSelectAllProductMasterDetailSettings is true.
        contextMenuGroups.Add(new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, CommandBuilder.CreateAsync(ProductMasterDetailSettingsSelectAll, () => CanSelectAllProductMasterDetailSettings))
            });
        ProductMasterDetailSettingsGridContext.ContextMenuItems = contextMenuGroups
            .OrderGroupsByPriority()
            .GetJoinedGroupCollections();

        NorrorelFormContext<EditApplicationSettingsViewModel> selectProductMasterDetailsFormContext = new();
        selectProductMasterDetailsFormContext.AddFieldTitle(BestmixToken.Field_SelectProductMasterDetails_Title);
        selectProductMasterDetailsFormContext.Entity = this;
        SelectProductMasterDetailsFormContext = selectProductMasterDetailsFormContext;
    }

    /// <summary>
    /// Requires a selected row and a selected column that is editable, since
    /// ProductMasterDetailSettingsSelectAll copies that cell's value.
    /// </summary>
    private bool CanSelectAllProductMasterDetailSettings => ProductMasterDetailSettingsGridContext.SelectedItem is not null && ProductMasterDetailSettingsGridContext.SelectedColumn is not null && ProductMasterDetailSettingsGridContext.SelectedColumn.IsEditable;

    /// <summary>
    /// Copies the selected cell's value to every visible row. For example, if the selected row has
    /// folder F and three rows are visible, each of the three rows gets ProductMasterFolderId =
    /// F.Id, and any of them without a WorkingCopy entry is added.
    /// </summary>
    private async Task ProductMasterDetailSettingsSelectAll()
    {
        ProductMasterDetailsSettingValue? selectedItem   = ProductMasterDetailSettingsGridContext.SelectedItem;
        NorrorelGridField?                   selectedColumn = ProductMasterDetailSettingsGridContext.SelectedColumn;

        if (selectedItem is not null && selectedColumn is not null)
        {
            // VisibleItems limits the change to rows the grid currently shows, so rows hidden by a
            // grid filter keep their values.
            List<ProductMasterDetailsSettingValue> items = ProductMasterDetailSettingsGridContext.VisibleItems().OfType<ProductMasterDetailsSettingValue>().ToList();

            // Columns are matched by the name of the header token given in
            // AddFieldForeignKeyLookup; a column whose header matches none of the four cases
            // changes nothing.
            switch (selectedColumn.HeaderTokenName)
            {
                case nameof(BestmixToken.Field_Template):       foreach (ProductMasterDetailsSettingValue item in items) { await OnPmdSettingsPmTemplateChanged(item, selectedItem.ProductMasterTemplate); } break;
                case nameof(NorrorelTranslateToken.Field_Folder):  foreach (ProductMasterDetailsSettingValue item in items) { await OnPmdSettingsPmFolderChanged(item, selectedItem.ProductMasterFolder); } break;
                case nameof(BestmixToken.Field_ConfigAsMain):   foreach (ProductMasterDetailsSettingValue item in items) { await OnPmdSettingsConfigMainChanged(item, selectedItem.ConfigurationMain); } break;
                case nameof(BestmixToken.Field_ConfigAsSub):    foreach (ProductMasterDetailsSettingValue item in items) { await OnPmdSettingsConfigSubChanged(item, selectedItem.ConfigurationSub); } break;
            }
        }
    }

    /// <summary>
    /// Sets the row's template id, then mirrors it into WorkingCopy. A row that is a clone has a
    /// separate WorkingCopy entry found by its DomainKey, which is updated directly. A row with no
    /// entry is added itself, so later edits find the row as its own entry.
    /// </summary>
    private Task OnPmdSettingsPmTemplateChanged(ProductMasterDetailsSettingValue settingValue, ListProductMasterTemplate pmTemplate)
    {
        settingValue.ProductMasterTemplateId = pmTemplate?.Id;
        ProductMasterDetailsSettingValue? existing = WorkingCopy.ProductMasterDetailsSettings.SettingValues.GetByDomainKey(settingValue.DomainKey);
        if (existing is not null) { existing.ProductMasterTemplateId = pmTemplate?.Id; } else { WorkingCopy.ProductMasterDetailsSettings.SettingValues.Add(settingValue); }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same mirroring as the template callback, for the folder id.
    /// </summary>
    private Task OnPmdSettingsPmFolderChanged(ProductMasterDetailsSettingValue settingValue, ListFolder folder)
    {
        settingValue.ProductMasterFolderId = folder?.Id;
        ProductMasterDetailsSettingValue? existing = WorkingCopy.ProductMasterDetailsSettings.SettingValues.GetByDomainKey(settingValue.DomainKey);
        if (existing is not null) { existing.ProductMasterFolderId = folder?.Id; } else { WorkingCopy.ProductMasterDetailsSettings.SettingValues.Add(settingValue); }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same mirroring as the template callback, for the main configuration id.
    /// </summary>
    private Task OnPmdSettingsConfigMainChanged(ProductMasterDetailsSettingValue settingValue, ListConfiguration configuration)
    {
        settingValue.ConfigurationMainId = configuration?.Id;
        ProductMasterDetailsSettingValue? existing = WorkingCopy.ProductMasterDetailsSettings.SettingValues.GetByDomainKey(settingValue.DomainKey);
        if (existing is not null) { existing.ConfigurationMainId = configuration?.Id; } else { WorkingCopy.ProductMasterDetailsSettings.SettingValues.Add(settingValue); }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same mirroring as the template callback, for the sub configuration id.
    /// </summary>
    private Task OnPmdSettingsConfigSubChanged(ProductMasterDetailsSettingValue settingValue, ListConfiguration configuration)
    {
        settingValue.ConfigurationSubId = configuration?.Id;
        ProductMasterDetailsSettingValue? existing = WorkingCopy.ProductMasterDetailsSettings.SettingValues.GetByDomainKey(settingValue.DomainKey);
        if (existing is not null) { existing.ConfigurationSubId = configuration?.Id; } else { WorkingCopy.ProductMasterDetailsSettings.SettingValues.Add(settingValue); }
        return Task.CompletedTask;
    }

    private async Task<NorrorelFormContext<ApplicationSettings>> CreateMultiblendSettingsFormContext()
    {
        // Nothing is awaited here; this line only satisfies the async signature.
        await Task.CompletedTask;

        NorrorelFormContext<ApplicationSettings> ctx = new();

        // A single text field for the solver options, 600 units wide and 100 pixels tall.
        ctx.AddFieldText(BestmixApplicationSettingKey.MultiblendOptimizationSolverOptions.TranslateToken, x => x.MultiblendOptimizationSolverOptions, DisplayWidth._600)
           .WithDisplayHeightInPixels(100);

        ctx.Entity = WorkingCopy;

        return ctx;
    }

    /// <summary>
    /// Binds WorkingCopy to a checkbox with a dependent dimension lookup, followed by a parameters
    /// section with a price weight unit lookup.
    /// </summary>
    private async Task<NorrorelFormContext<ApplicationSettings>> CreateEvaluationOptimizationSettingsFormContext()
    {
        NorrorelFormContext<ApplicationSettings> ctx = new();

        // ExecuteEvaluationOptimizationWhenSavingDimension section
        ExecuteEvaluationOptimizationWhenSavingDimensionVisible = WorkingCopy.ExecuteEvaluationOptimizationWhenSavingPerDimension == true;

        // The checkbox callback switches the dimension field's visibility, and on uncheck it
        // clears the dimension id so no value stays stored behind the hidden field.
        ctx.AddFieldCheckBox(BestmixToken.Field_ExecuteEvaluationOptimizationWhenSavingPerDimension, entity => entity.ExecuteEvaluationOptimizationWhenSavingPerDimension, x =>
        {
            ExecuteEvaluationOptimizationWhenSavingDimensionVisible = x;

            if (!x)
            {
                WorkingCopy.ExecuteEvaluationOptimizationWhenSavingDimensionId = null;
            }

            return Task.CompletedTask;
        });

        // ExecuteEvaluationOptimizationWhenSavingDimension
        IList<ListDimension> dimensions = await ApiClient.GetListObjects<ListDimension>();
        NorrorelGridContext<ListDimension> dimensionGridContext = GridContextBuilder.CreateLookupEditContext(dimensions);

        // The dimension is marked required but is visible only while the checkbox flag is set, and
        // it is indented under the checkbox.
        ctx.AddFieldLookupedit(BestmixToken.Field_Dimension, entity => entity.ExecuteEvaluationOptimizationWhenSavingDimension, dimensionGridContext, DisplayWidth._300, x =>
           {
               WorkingCopy.ExecuteEvaluationOptimizationWhenSavingDimensionId = x?.Id;
               return Task.CompletedTask;
           })
           .WithIsRequired(true)
           .WithDynamicIsVisible(() => ExecuteEvaluationOptimizationWhenSavingDimensionVisible)
           .WithIndentation(25);

        // Parameters for Price
        ctx.AddFieldTitle(BestmixToken.Field_Parameters);

        // PriceWeightUnit
        IList<ListUnit> units = await ApiClient.GetListObjects<ListUnit>();
        // Keeps only units whose DomainSubTypeName equals the weight unit type name.
        NorrorelFilter<ListUnit> priceWeightUnitFilter = new(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);
        NorrorelObservableFilteredCollection<ListUnit> priceWeightUnitsCollection = new (priceWeightUnitFilter, units);
        NorrorelGridContext<ListUnit> priceWeightUnitDropdownGridContext = GridContextBuilder.CreateLookupEditContext(priceWeightUnitsCollection);
        // The same filter is set as the grid's fixed filter, so the dropdown matches the filtered
        // collection it was built from.
        priceWeightUnitDropdownGridContext.FixedFilter = priceWeightUnitFilter;

        ctx.AddFieldLookupedit(BestmixToken.Field_PriceWeightUnit, entity => entity.EvaluationOptimizationPriceUnitWeight, priceWeightUnitDropdownGridContext, DisplayWidth._300, x =>
            {
                WorkingCopy.EvaluationOptimizationPriceUnitWeightId = x?.Id;
                return Task.CompletedTask;
            })
            .WithIsRequired(false);

        // The form binds to WorkingCopy itself, so its bound fields edit the settings being saved,
        // and the lookup callbacks set the matching ids.
        ctx.Entity = WorkingCopy;

        return ctx;
    }
}
