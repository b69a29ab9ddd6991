/*
 * Lets the user pick which customers' ingredient price list overlays are migrated from BX3, and
 * then runs that migration. CreateImportOptionsFoldersSelectionContext loads customers into
 * Customers and marks each one from the shared ImportSettings.IngredientPricelistCustomerIds, then
 * builds a checkbox grid over them. Row and header checkbox handlers keep that id list in step
 * with the grid while the user edits it. DoDataMigration rebuilds the id list from Customers and
 * passes it to the BX3 migrator, along with the ingredient price list folders held in
 * ImportSettings, so the grid must be filled first or no customer ids are sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.DataMigration;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class IngredientPricelistCustomerOverlayDataMigrationItem : IDataMigrationItem
{
    public GeneralDataMigrationSettings ImportSettings { get; set; }
    public bool RunInBatches { get; set; } = true;
    public bool RunInParallel { get; set; } = true;
    public bool ShowCheckBox { get; set; } = true;
    public NorrorelTranslateToken Description { get; } = BestmixToken.Uilabel_IngredientCustomerPrice;
    public NorrorelTranslateToken ExtendedDescription { get; } = BestmixToken.Uilabel_IngredientCustomerPrice;
    /// <summary>
    /// Rows of the customer grid; DoDataMigration reads the selection from here, not from
    /// ImportSettings.
    /// </summary>
    public NorrorelObservableCollection<SelectionValue<ListCustomer>> Customers { get; } = new();
    
    public IngredientPricelistCustomerOverlayDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
    }

    public bool IsSelected { get; set; }

    public bool IsRelatedSelected { get; set; }

    public NorrorelImage Image => BestmixDomainType.IngredientPricelistCustomerOverlay.Image;

    public Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        return Task.FromResult(new NorrorelFormContext<IngredientPricelistCustomerOverlayDataMigrationItem>() {Entity = this} as
            INorrorelFormContext);
    }

    /// <summary>
    /// Only BX3 migration has customer options; any other migration type gets null and leaves
    /// Customers untouched.
    /// </summary>
    public async Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        if (migrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            // Customer id -1 is filtered out, so it is never shown or selected.
            var customers = (await viewModel.ApiClient.GetListObjects<ListCustomer>())
                .Where(x => x.Id != -1).ToList();

            // A null list means no earlier choice, so every loaded customer starts selected; a
            // non-null list, even an empty one, is kept as it is.
            if (ImportSettings.IngredientPricelistCustomerIds == null)
            {
                ImportSettings.IngredientPricelistCustomerIds = new List<int>();
                ImportSettings.IngredientPricelistCustomerIds.AddRange(customers.Select(x=> x.Id));
            }
            
            // Clearing first stops rows from piling up when the options are opened more than once.
            Customers.Clear();
            customers.ForEach(x=>
            {
                Customers.Add(new SelectionValue<ListCustomer>(x)
                {
                    IsSelected = ImportSettings.IngredientPricelistCustomerIds.Contains(x.Id)
                });
            });
            
            
            return CreateCustomerGridContext(viewModel);
        }

        return null;
    }

    public async Task DoDataMigration(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrator = new BX3IngredientPriceListOverlayCustomerDataMigrator(viewModelFacade);
        
        // Overwrites the stored ids with the grid's checked rows: if customers 3 and 7 are
        // checked, the list becomes [3, 7] whatever the handlers left in it.
        ImportSettings.IngredientPricelistCustomerIds = Customers.Where(x => x.IsSelected).Select(x => x.Value.Id).ToList();
        
        var options = new DataMigrationOptions<IngredientPricelistCustomerOverlay>()
        {
            SelectedFolders = ImportSettings.IngredientPricelistSelectedFolders,
            Ids = ImportSettings.IngredientPricelistCustomerIds.Select(x=> (int?)x).ToList()
        };
        
        await dataMigrator.DoDataMigration(options);
    }

    public void Initialize(BestmixMigrationType migrationType)
    {
    }

    public INorrorelGridContext CreateCustomerGridContext(ViewModelBase viewModel)
    {
        var ctx = viewModel.GridContextBuilder
            .CreateEntitySelectionContext<SelectionValue<ListCustomer>, ListCustomer>().WithoutAuditFields();

        // The lambda reads ImportSettings.IngredientPricelistCustomerIds at each click, so it
        // follows the new list that SetSelectionForAll assigns.
        ctx.AddFieldCheckBox(BestmixToken.Field_Select, x => x.IsSelected, true,
                x => SelectedChanged(x, ImportSettings.IngredientPricelistCustomerIds), false, null, 0)
            .WithShowHeaderCheckBox()
            .WithHeaderCheckboxChanged((SetSelectionForAll(ctx)));
        
        ctx.Items = Customers;

        return ctx;
    }
    
    /// <summary>
    /// Adds or removes the row's id so the list matches the new checkbox state; checking an id
    /// already present or unchecking one that is absent changes nothing, so no duplicates arise.
    /// </summary>
    public Task SelectedChanged(RowCellValue rowCell, List<int> selectedIds)
    {
        var ingredientId = ((SelectionValue<ListCustomer>)rowCell.CurrentRow).Id;
        var isSelected = (bool)rowCell.CellValue;

        if (isSelected && !selectedIds.Contains(ingredientId))
        {
            selectedIds.Add(ingredientId);
        }
        else if (!isSelected && selectedIds.Contains(ingredientId))
        {
            selectedIds.Remove(ingredientId);
        }
        
        return Task.CompletedTask;
    }
    
    private Action<bool> SetSelectionForAll(NorrorelGridContext<SelectionValue<ListCustomer>> ctx)
    {
        // Sets the checkbox only on rows the grid reports as visible, then rebuilds the id list
        // from every checked row, hidden ones included.
        return (value) =>
        {
            var visibleItems = ctx.VisibleItems?.Invoke() ?? new List<ListSite>();
            ctx.Items.Where(x => visibleItems.Contains(x)).ForEach(x => { x.IsSelected = value; });
            
            ImportSettings.IngredientPricelistCustomerIds = ctx.Items.Where(x => x.IsSelected).Select(x => x.Id).ToList();
        };
    }
}
