/*
 * Base view model for batch editing the production parameters of one entity per site. It builds
 * one grid row per selected site from the loaded entity rows. It shows them with site and unit
 * columns plus parameter columns added by a helper. Each edit, single or check-all, goes to a
 * server function that returns updated rows. Those rows are copied by Id into both Entities and
 * PropertyValuesRows, so the loaded data and the displayed grid stay in step. Subclasses supply
 * the set-value API function and the grid settings key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.DomainObjects.Common;

namespace Bestmix.Frontend.ViewModels.EntityProcessing;

[UseViewFrom(typeof(MultipleEntitiesBaseViewModel<,,,>))]
public abstract class EntityProcessingProductionParameterViewModel : MultipleEntitiesBaseViewModel<ListSite, ListSite, BatchProcessingProductionParameterRow, BatchProcessingProductionParameterRow>
{
    /// <summary>
    /// Loaded in InitializeData and handed to the column helper when the grid context is built.
    /// </summary>
    private IList<ListDosingPlace> _dosingPlaces;
    /// <summary>
    /// Starts as an empty list so CalculateDataRows can add to it without a null check; the grid
    /// reads it through DynamicItems.
    /// </summary>
    private List<BatchProcessingProductionParameterRow> _propertyValuesRows = [];

    #region BatchProcessingBaseImplementation

    protected abstract NorrorelApiFunction SetProductionParameterValueBatchProcessing { get; }
    protected abstract NorrorelUserSettingKey DataGridUserSettingsKey { get; }

    #endregion


    protected EntityProcessingProductionParameterViewModel(Configuration configuration) : base(configuration, true)
    {
    }

    public override NorrorelImage Image => BestmixImage.ProductionParameters;

    public List<BatchProcessingProductionParameterRow> PropertyValuesRows
    {
        get => _propertyValuesRows;
        set
        {
            // List equality is by reference, so assigning the same list raises no notification;
            // Add on the list never notifies.
            if (Equals(_propertyValuesRows, value))
            {
                return;
            }

            _propertyValuesRows = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PropertyValuesRows)));
        }
    }

    protected override void OnBeforeBaseInitialized()
    {
        // Tab label and image; the product subclass calls this before setting its own header and
        // keys.
        DataTabToken = BestmixToken.Navigation_Parameters;
        DataTabImage = BestmixImage.ProductionParameters;
    }

    public override async Task InitializeData()
    {
        await base.InitializeData();

        _dosingPlaces = await ApiClient.GetListObjects<ListDosingPlace>();
    }

    protected override void CalculateDataRows(bool clearRowData = false)
    {
        // Only the first selected entity is shown; with no selection the id is 0 and no rows
        // match.
        var entityId = Entity.Selections.ObjectCollection1.EntityIds.FirstOrDefault();

        // True rebuilds from scratch; otherwise existing rows stay and only missing entity/site
        // pairs are added.
        if (clearRowData)
        {
            PropertyValuesRows = [];
        }

        foreach (var site in SubEntities)
        {
            foreach (var row in Entities
                                    .Where(x => x.EntityTypedId.Id == entityId && x.SiteId == site.Id)
                                    .ToList())
            {
                // At most one grid row per entity and site, so when several entity rows match a
                // site only the first creates one; SingleOrDefault throws if the list already
                // holds two for the pair.
                var existingRow = PropertyValuesRows
                    .SingleOrDefault(x => x.EntityTypedId.Id == entityId && x.SiteId == site.Id);

                if (existingRow == null)
                {
                    existingRow = new BatchProcessingProductionParameterRow
                    {
                        // navigation properties
                        EntityTypedId = row.EntityTypedId,
                        SiteId = row.SiteId,

                        IsReadOnly = row.IsReadOnly,
                        IsAvailable = row.IsAvailable,
                        Scale = row.Scale,
                        DosingOrder = row.DosingOrder,
                        Bin = row.Bin,
                        VisualThreshold = row.VisualThreshold,
                        VisualCapacity = row.VisualCapacity,
                        VisualRoundingFactor = row.VisualRoundingFactor,
                        CompositionUnitId = row.CompositionUnitId,
                        DosingPlaceId = row.DosingPlaceId
                    };

                    PropertyValuesRows.Add(existingRow);
                }
            }
        }
    }

    protected override NorrorelGridContext<BatchProcessingProductionParameterRow> CreateDataGridContext()
    {
        // GridBands starts empty; the helper below may add bands.
        var gridContext = new NorrorelGridContext<BatchProcessingProductionParameterRow> { GridBands = [] };

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Site.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Site.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Site.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Site.Folder.DisplayValue);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.CompositionUnit.DescriptionOrNoDescription);

        // Same fallback of 4 decimals when the recipe setting is unset.
        var settingsValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        var decimals = settingsValue == null
            ? 4
            : settingsValue.FromJson<int>();

        // Adds the parameter columns and wires cell edits to ValueEdited and the check-all control
        // to AvailabilitySelectorForAll.
        BatchProcessingViewModelHelper.AddProductionParameterFieldsForSiteGridContext(
            gridContext,
            Entity,
            ValueEdited,
            AvailabilitySelectorForAll,
            this,
            _dosingPlaces,
            false,
            decimals);

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(DataGridUserSettingsKey);

        // Evaluated on each read, so replacing PropertyValuesRows is picked up by the grid.
        gridContext.DynamicItems = () => PropertyValuesRows;

        return gridContext;
    }

    /// <summary>
    /// Sets availability on every visible, editable row locally, then sends a single batch call for
    /// all of them.
    /// </summary>
    private async void AvailabilitySelectorForAll(bool selected)
    {
        // Read-only rows are skipped; if VisibleItems is not set, items is null and the method
        // returns early.
        var items = DataGridContext.VisibleItems?.Invoke().OfType<BatchProcessingProductionParameterRow>().Where(r => !r.IsReadOnly).ToList();

        if (items.IsNullOrEmpty())
        {
            return;
        }

        items.ForEach(r => r.IsAvailable = selected);

        // Entity ids are deduplicated but site ids are not: rows for sites 3 and 5 of entity 7
        // give [7] and [3, 5].
        var productionParameterIds = items.Select(i => i.EntityTypedId.Id).Distinct().ToList();
        var siteIds = items.Select(r => r.SiteId).ToList();

        var decimalsValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        var decimals = decimalsValue == null
            ? 4
            : decimalsValue.FromJson<int>();

        // The property being set is named by the Available token, so the server treats this like
        // an availability cell edit.
        var arg = new SetProductionParameterValueBatchProcessingArg(productionParameterIds, siteIds, selected, ConfigurationCustomDataProvider.Available.TokenName, decimals);
        await ValueEdited(arg);
    }

    /// <summary>
    /// A single cell edit becomes a batch argument with one entity id and one site id.
    /// </summary>
    private Task ValueEdited(RowCellValue rowCell, string propertyName)
    {
        var row = (BatchProcessingProductionParameterRow)rowCell.CurrentRow;
        var newValue = rowCell.CellValue;

        var settingsValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        var decimals = settingsValue == null
            ? 4
            : settingsValue.FromJson<int>();

        var arg = new SetProductionParameterValueBatchProcessingArg([row.EntityTypedId.Id], [row.SiteId], newValue, propertyName, decimals);

        return ValueEdited(arg);
    }

    private async Task ValueEdited(SetProductionParameterValueBatchProcessingArg arg)
    {
        // The task is stored in SetValueTask before it is awaited, so it can be reached while the
        // request runs.
        SetValueTask = ExecuteFunction(SetProductionParameterValueBatchProcessing, Entity, arg);
        // The server answers with the affected rows as JSON.
        var updatedRows = (await SetValueTask).Result.Json.FromJson<List<BatchProcessingProductionParameterRow>>();

        // Returned rows are matched by Id, and unmatched ones are ignored. Only the listed fields
        // are copied; IsReadOnly and CompositionUnitId keep their values.
        updatedRows
            .Join(
                Entities,
                updatedRow => updatedRow.Id,
                row => row.Id,
                (updatedRow, row) => new { updatedRow, row })
            .ForEach(x =>
            {
                x.row.IsAvailable = x.updatedRow.IsAvailable;
                x.row.Scale = x.updatedRow.Scale;
                x.row.DosingOrder = x.updatedRow.DosingOrder;
                x.row.Bin = x.updatedRow.Bin;
                x.row.VisualThreshold = x.updatedRow.VisualThreshold;
                x.row.VisualCapacity = x.updatedRow.VisualCapacity;
                x.row.VisualRoundingFactor = x.updatedRow.VisualRoundingFactor;
                x.row.DosingPlaceId = x.updatedRow.DosingPlaceId;
            });

        // Same copy for the grid rows, so the displayed values reflect what the server stored.
        updatedRows
            .Join(
                PropertyValuesRows,
                updatedRow => updatedRow.Id,
                row => row.Id,
                (updatedRow, row) => new { updatedRow, row })
            .ForEach(x =>
            {
                x.row.IsAvailable = x.updatedRow.IsAvailable;
                x.row.Scale = x.updatedRow.Scale;
                x.row.DosingOrder = x.updatedRow.DosingOrder;
                x.row.Bin = x.updatedRow.Bin;
                x.row.VisualThreshold = x.updatedRow.VisualThreshold;
                x.row.VisualCapacity = x.updatedRow.VisualCapacity;
                x.row.VisualRoundingFactor = x.updatedRow.VisualRoundingFactor;
                x.row.DosingPlaceId = x.updatedRow.DosingPlaceId;
            });
    }

    protected override void SubEntityFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
    {
        // A null folder or one with HierarchicalId -1 filters on all folder ids; otherwise only
        // the chosen folder's sites are shown.
        DataGridContext.FixedFilter = folder != null && folder.HierarchicalId != -1
            ? new(x => x.Site.FolderId, folder.Id)
            : new(x => x.Site.FolderId, allFoldersIds);
    }

    protected override IList<ListSite> GetSubEntitiesForFolderNavigation()
    {
        // Only sites currently selected in the entity selection; without a selection view model or
        // selected items the result is empty.
        var selectedItemsIds = EntitySelectionViewModel?.SelectedItems?.Select(x => x.Id);
        return SubEntities.Where(x => selectedItemsIds != null && selectedItemsIds.Contains(x.Id)).ToList();
    }
}
