/*
 * Lets the user choose which customers' ingredient customer overlays are migrated from BX3, then
 * runs BX3IngredientCustomerOverlayDataMigrator for them.
 * CreateImportOptionsFoldersSelectionContext loads the customers, seeds
 * ImportSettings.IngredientCustomerIds with every customer on first use, and fills Customers,
 * which CreateCustomerGridContext binds to a checkbox grid. Row and header checkbox handlers keep
 * IngredientCustomerIds in step with the grid. DoDataMigration rebuilds the id list from Customers
 * and passes it, together with the ingredient folder selection, to the migrator, so the grid has
 * to be built first or the list ends up empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.ImportSettings;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class IngredientCustomerOverlayDataMigrationItem : IDataMigrationItem
{
    public GeneralDataMigrationSettings ImportSettings { get; set; }
    public bool RunInBatches { get; set; } = true;
    public bool RunInParallel { get; set; } = true;

    public bool ShowCheckBox { get; set; } = true;
    /// <summary>
    /// Rows of the customer grid; the grid edits this same collection, so DoDataMigration reads the
    /// user's ticks from here.
    /// </summary>
    public NorrorelObservableCollection<SelectionValue<ListCustomer>> Customers { get; } = [];

    public IngredientCustomerOverlayDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
    }


    public bool IsSelected { get; set; }
    public bool IsRelatedSelected { get; set; }

    public NorrorelTranslateToken Description => BestmixDomainType.IngredientCustomerOverlay.TranslateToken;
    public NorrorelTranslateToken ExtendedDescription => BestmixDomainType.IngredientCustomerOverlay.TranslateToken;
    public NorrorelImage Image => BestmixDomainType.IngredientCustomerOverlay.Image;

    public async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        await Task.CompletedTask;
        // Carries no fields, so this item has no extra form options.
        return new NorrorelFormContext<IngredientCustomerOverlayDataMigrationItem>
                   {
                       Entity = this
                   };
    }

    public async Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        if (migrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            // The customer with Id -1 is left out of both the grid and the default selection.
            IEnumerable<ListCustomer> allCustomers = (await viewModel.ApiClient.GetListObjects<ListCustomer>()).Where(x => x.Id != -1);

            // A null list means nothing was chosen yet, so every customer starts selected; a
            // non-null list, even an empty one, is kept as the user left it.
            if (ImportSettings.IngredientCustomerIds == null)
            {
                ImportSettings.IngredientCustomerIds = new List<int>();
                ImportSettings.IngredientCustomerIds.AddRange(allCustomers.Select(x => x.Id));
            }

            // Cleared first so that opening the options again does not add each customer twice.
            Customers.Clear();
            allCustomers.ForEach(x => Customers.Add(new SelectionValue<ListCustomer>(x)
                                                        {
                                                            IsSelected = ImportSettings.IngredientCustomerIds.Contains(x.Id)
                                                        }));



            return CreateCustomerGridContext(viewModel);
        }

        // Other migration types get no customer grid.
        return null;
    }

    public async Task DoDataMigration(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrator = new BX3IngredientCustomerOverlayDataMigrator(viewModelFacade);

        // Overwrites the settings with the grid's current ticks; if Customers was never filled,
        // this becomes an empty list.
        ImportSettings.IngredientCustomerIds = Customers.Where(x => x.IsSelected).Select(x => x.Value.Id).ToList();

        // Ids are widened to int? because the options type expects nullable ids.
        DataMigrationOptions<IngredientCustomerOverlay> options = new()
                                                                  {
                                                                      SelectedFolders = ImportSettings.IngredientSelectedFolders,
                                                                      Ids = ImportSettings.IngredientCustomerIds.Select(x => (int?)x).ToList()
                                                                  };

        await dataMigrator.DoDataMigration(options);
    }

    public void Initialize(BestmixMigrationType migrationType)
    {
    }

        public INorrorelGridContext CreateCustomerGridContext(ViewModelBase viewModel)
        {
            NorrorelGridContext<SelectionValue<ListCustomer>> gridContext = viewModel.GridContextBuilder.CreateEntitySelectionContext<SelectionValue<ListCustomer>, ListCustomer>(MetaModelGridFieldType.With_Menu_NoSorting)
                                                                                   .WithoutAuditFields();

            // The lambda reads ImportSettings.IngredientCustomerIds each time it fires, so it
            // still updates the right list after the header handler has replaced it.
            gridContext.AddFieldCheckBox(BestmixToken.Field_Select, x => x.IsSelected, true, x => SelectedChanged(x, ImportSettings.IngredientCustomerIds), false, null, 0)
                       .WithShowHeaderCheckBox()
                       .WithHeaderCheckboxChanged(SetSelectionForAll(gridContext));

            // Binding the same collection means row checkbox edits change the IsSelected flags
            // that DoDataMigration later reads.
            gridContext.Items = Customers;

            return gridContext;
        }

        public Task SelectedChanged(RowCellValue rowCell, List<int> selectedIds)
        {
            SelectionValue<ListCustomer> selectionValue = (SelectionValue<ListCustomer>)rowCell.CurrentRow;
            int id = selectionValue.Id;
            bool isSelected = (bool)rowCell.CellValue;

            // The checks keep the list free of duplicates. For example, ticking an already listed
            // id, or unticking one that is not listed, leaves it unchanged.
            if (isSelected && !selectedIds.Contains(id))
            {
                selectedIds.Add(id);
            }
            else if (!isSelected && selectedIds.Contains(id))
            {
                selectedIds.Remove(id);
            }

            return Task.CompletedTask;
        }

        private Action<bool> SetSelectionForAll(NorrorelGridContext<SelectionValue<ListCustomer>> ctx)
        {
            return value =>
                   {
                       // If the grid supplies no VisibleItems delegate, the fallback list is empty
                       // and the header checkbox changes no rows.
                       IList visibleItems = ctx.VisibleItems?.Invoke() ?? new List<SelectionValue<ListCustomer>>();
                       // Only visible rows are toggled. With three customers and a filter showing
                       // two, unticking the header clears those two, and the hidden third keeps
                       // its state.
                       ctx.Items.Where(x => visibleItems.Contains(x))
                          .ForEach(x => x.IsSelected = value);

                       // The list is rebuilt from all items, hidden ones included, so in that
                       // example it would hold only the third customer's id.
                       ImportSettings.IngredientCustomerIds=ctx.Items.Where(x => x.IsSelected).Select(x => x.Id).ToList();
                   };
        }
}
