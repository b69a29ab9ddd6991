/*
 * Lets the user pick which sites' ingredient overlays are migrated from BX3, then runs the overlay
 * migrator with those site ids. When the selection grid is requested for a BX3 migration, the code
 * loads the sites (leaving out id -1). On first use it fills the stored site id list with all of
 * them, then rebuilds Sites with a checked flag for each site. The row and header checkbox
 * callbacks keep ImportSettings.IngredientSiteIds in step with the grid. DoDataMigration rebuilds
 * that list from Sites and passes it, with the ingredient folders, to the migrator, so if the grid
 * was never built, Sites is empty and no ids are passed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business;
using Bestmix.Business.Helpers;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Core;
using TranslateTokens = Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{

    public class IngredientSiteOverlayDataMigrationItem : IDataMigrationItem
    {
        public GeneralDataMigrationSettings ImportSettings { get; set; }
        public bool RunInBatches { get; set; } = true; 
        public bool RunInParallel { get; set; } = true; 
        public bool ShowCheckBox { get; set; } = true;      
        /// <summary>
        /// Rows behind the site grid; cleared and refilled on each grid request and read again by
        /// DoDataMigration.
        /// </summary>
        public NorrorelObservableCollection<SelectionValue<ListSite>> Sites { get; } = [];

        public IngredientSiteOverlayDataMigrationItem(GeneralDataMigrationSettings importSettings)
        {
            ImportSettings = importSettings;
        }

        public bool IsSelected { get; set; }

        public bool IsRelatedSelected { get; set; }

        public NorrorelTranslateToken Description => BestmixDomainType.IngredientSiteOverlay.TranslateToken;

        public NorrorelTranslateToken ExtendedDescription => BestmixDomainType.IngredientSiteOverlay.TranslateToken;

        public NorrorelImage Image => BestmixDomainType.IngredientSiteOverlay.Image;

        public Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            var formContext = new NorrorelFormContext<IngredientSiteOverlayDataMigrationItem>()
            {
                Entity = this
            };            
            return Task.FromResult<INorrorelFormContext>(formContext);
        }

        public async Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {           
            // Types are compared by Name; any other migration type gets null and so no site grid.
            if (migrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
            {
                var availableSites = (await viewModel.ApiClient.GetListObjects<ListSite>()).Where(x => x.Id != -1);
                
                // Null means no earlier choice, so every site starts checked; an empty list is
                // kept, so clearing all sites earlier stays cleared.
                if (ImportSettings.IngredientSiteIds == null)
                {
                    ImportSettings.IngredientSiteIds = [];
                    ImportSettings.IngredientSiteIds.AddRange(availableSites.Select(x => x.Id));
                }
                
                Sites.Clear();
                // Example: stored ids [3, 5] and sites 3, 5, 7 give rows 3 and 5 checked and 7
                // unchecked.
                availableSites.ForEach(x => Sites.Add(new SelectionValue<ListSite>(x) { IsSelected = ImportSettings.IngredientSiteIds.Contains(x.Id) }));
                return CreateSiteGridContext(viewModel);
            }            

            return null;
        }

        public async Task DoDataMigration(DataMigrationViewModelFacade viewModelFacade)
        {
            var dataMigrator = new BX3IngredientSiteOverlayDataMigrator(viewModelFacade);
            // The checkboxes decide the result, and the list is written back so the settings keep
            // the last choice.
            ImportSettings.IngredientSiteIds = Sites.Where(x => x.IsSelected).Select(x => x.Value.Id).ToList();
            var dataMigrationOptions = new DataMigrationOptions<IngredientSiteOverlay>()
            {
                SelectedFolders = ImportSettings.IngredientSelectedFolders,
                Ids = ImportSettings.IngredientSiteIds.Select(x => new int?(x)).ToList(),
            };
            await dataMigrator.DoDataMigration(dataMigrationOptions);
        }

        public void Initialize(BestmixMigrationType migrationType)
        {
        }

        public INorrorelGridContext CreateSiteGridContext(ViewModelBase viewModel)
        {           
            var ctx = viewModel.GridContextBuilder.CreateEntitySelectionContext<SelectionValue<ListSite>, ListSite>().WithoutAuditFields();
            // The lambda reads ImportSettings.IngredientSiteIds at each toggle, so it still
            // reaches the new list after a header toggle replaces it.
            ctx.AddFieldCheckBox(TranslateTokens.BestmixToken.Field_Select, x => x.IsSelected, true, x => SelectedChanged(x, ImportSettings.IngredientSiteIds), false, null, 0).WithShowHeaderCheckBox(true).WithHeaderCheckboxChanged(SetSelectionForAll(ctx));

            ctx.Items = Sites;

            return ctx;
        }
        
        /// <summary>
        /// Keeps selectedIds free of duplicates: checking site 4 when [2] is held gives [2, 4], and
        /// unchecking 2 then gives [4]; toggling to a state already held changes nothing.
        /// </summary>
        public Task SelectedChanged(RowCellValue rowCell, List<int> selectedIds)
        {
            int siteId = ((SelectionValue<ListSite>)rowCell.CurrentRow).Id;
            bool isSelected = (bool)rowCell.CellValue;

            if (isSelected && !selectedIds.Contains(siteId))
            {
                selectedIds.Add(siteId);
            }
            else if (!isSelected && selectedIds.Contains(siteId))
            {
                selectedIds.Remove(siteId);
            }

            return Task.CompletedTask;
        }

        private System.Action<bool> SetSelectionForAll(NorrorelGridContext<SelectionValue<ListSite>> ctx)
        {
            return (value) =>
            {
                // Only rows the grid reports as visible are switched; with no VisibleItems
                // delegate or a null result, no row changes.
                var visibleItems = ctx.VisibleItems?.Invoke() ?? new List<ListSite>();
                ctx.Items.Where(x => visibleItems.Contains(x)).ForEach(x => x.IsSelected = value);
                // Rebuilt from every row, not just the visible ones, so hidden rows keep their
                // earlier selection in the list.
                ImportSettings.IngredientSiteIds = ctx.Items.Where(x => x.IsSelected).Select(x => x.Id).ToList();
            };
        }

    }

}
