/*
 * Lets the user choose which sites take part in migrating ingredient price list site overlays from
 * BX3, then runs the BX3 overlay migrator for those sites. The folder-selection step loads the
 * sites, fills Sites with one selectable row per site and returns a checkbox grid over them. The
 * grid keeps ImportSettings.IngredientPricelistSiteIds in step: row checkboxes go through
 * SelectedChanged, and the header checkbox goes through SetSelectionForAll. DoDataMigration
 * rebuilds that id list from Sites, so the grid must be built first; if Sites is still empty, the
 * migrator gets an empty id list.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class IngredientPricelistSiteOverlayDataMigrationItem : IDataMigrationItem
{
    #region Properties

    public GeneralDataMigrationSettings ImportSettings { get; set; }
    public bool RunInBatches { get; set; } = true;
    public bool RunInParallel { get; set; } = true;
    public bool ShowCheckBox { get; set; } = true;
    public NorrorelTranslateToken Description { get; } = BestmixToken.Uilabel_IngredientSitePrice;
    public NorrorelTranslateToken ExtendedDescription { get; } = BestmixToken.Uilabel_IngredientSitePrice;
    public NorrorelObservableCollection<SelectionValue<ListSite>> Sites { get; } = new NorrorelObservableCollection<SelectionValue<ListSite>>();
    #endregion

    #region Constructors

    public IngredientPricelistSiteOverlayDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
    }
    #endregion

    #region Properties

    public bool IsSelected { get; set; }
    public bool IsRelatedSelected { get; set; }
    public NorrorelImage Image => BestmixDomainType.IngredientPricelistSiteOverlay.Image;

    public Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        // The form has no fields of its own and only binds this item as the entity.
        var context = new NorrorelFormContext<IngredientPricelistSiteOverlayDataMigrationItem>(null)
        {
            Entity = this
        };
        return Task.FromResult((INorrorelFormContext)context);
    }
    #endregion

    #region DataMigration Interface-implementation

    public async Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        if (migrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            // Sites with Id -1 are left out, so they never appear in the grid or in the id list.
            var sites = (await viewModel.ApiClient.GetListObjects<ListSite>(null, false)).Where(x => x.Id != -1);
            // A null list means no choice has been stored yet, so every loaded site starts
            // selected. An existing list, even an empty one, is kept and decides which rows start
            // checked.
            if (ImportSettings.IngredientPricelistSiteIds == null)
            {
                ImportSettings.IngredientPricelistSiteIds = new List<int>();
                ImportSettings.IngredientPricelistSiteIds.AddRange(sites.Select(x => x.Id));
            }

            // Clearing first stops repeated calls from adding the same sites twice.
            Sites.Clear();
            sites.ForEach(x => Sites.Add(new SelectionValue<ListSite>(x)
            {
                IsSelected = ImportSettings.IngredientPricelistSiteIds.Contains(x.Id)
            }));
            return CreateSiteGridContext(viewModel);
        }
        // Other migration types get no site grid.
        return null;
    }

    public async Task DoDataMigration(DataMigrationViewModelFacade viewModelFacade)
    {
        var bx3IngredientPricelistSiteOverlayDataMigrator = new BX3IngredientPriceListOverlaySiteDataMigrator(viewModelFacade);
        // The grid rows are the source of truth here: the stored list is overwritten with the ids
        // of the rows that are currently checked.
        ImportSettings.IngredientPricelistSiteIds = Sites.Where(x => x.IsSelected).Select(x => x.Value.Id).ToList();
        var dataMigrationOptions = new DataMigrationOptions<IngredientPricelistSiteOverlay>
        {
            SelectedFolders = ImportSettings.IngredientPricelistSelectedFolders,
            Ids = ImportSettings.IngredientPricelistSiteIds.Select(x => (int?)x).ToList(),
        };
        await bx3IngredientPricelistSiteOverlayDataMigrator.DoDataMigration(dataMigrationOptions);
    }

    public void Initialize(BestmixMigrationType migrationType)
    {

    }
    #endregion

    #region overlay Site

    public INorrorelGridContext CreateSiteGridContext(ViewModelBase viewModel)
    {
        var context = viewModel.GridContextBuilder.CreateEntitySelectionContext<SelectionValue<ListSite>, ListSite>(MetaModelGridFieldType.CheckField)
            .WithoutAuditFields();

        // The row callback reads ImportSettings.IngredientPricelistSiteIds each time it runs, so
        // it keeps working after SetSelectionForAll replaces that list.
        context.AddFieldCheckBox(BestmixToken.Field_Select, x => x.IsSelected, true, x => SelectedChanged(x, ImportSettings.IngredientPricelistSiteIds), showHeaderCheckbox: false, checkboxChanged: null, forcePosition: 0)
            .WithShowHeaderCheckBox(true).WithHeaderCheckboxChanged(SetSelectionForAll(context));
        context.Items = Sites;

        return context;
    }

    /// <summary>
    /// Keeps selectedIds free of duplicates by adding an id only when it is checked and absent, and
    /// removing it only when it is unchecked and present. For example, with [1, 2], checking row 3
    /// gives [1, 2, 3], and then unchecking row 2 gives [1, 3].
    /// </summary>
    public Task SelectedChanged(RowCellValue rowCell, List<int> selectedIds)
    {
        var blackListId = (rowCell.CurrentRow as SelectionValue<ListSite>).Id;
        var blackListValue = (bool)rowCell.CellValue;
        if (blackListValue && !selectedIds.Contains(blackListId))
        {
            selectedIds.Add(blackListId);
        }
        else if (!blackListValue && selectedIds.Contains(blackListId))
        {
            selectedIds.Remove(blackListId);
        }
        return Task.CompletedTask;
    }

    private Action<bool> SetSelectionForAll(NorrorelGridContext<SelectionValue<ListSite>> ctx)
    {
        return value =>
        {
            // With no visible-items callback, no row changes, but the id list is still rebuilt.
            var visibleItems = ctx.VisibleItems?.Invoke() ?? new List<ListSite>();

            // Only rows in the visible set are changed; rows hidden by filtering keep their own
            // state.
            ctx.Items.Where(x => visibleItems.Contains(x)).ForEach(x => x.IsSelected = value);
            // The list is rebuilt from every row, so hidden rows that are checked stay in the
            // selection.
            ImportSettings.IngredientPricelistSiteIds = ctx.Items.Where(x => x.IsSelected).Select(x => x.Id).ToList();
        };
    }

    #endregion
}
