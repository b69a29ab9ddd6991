/*
 * Builds a hierarchical folder picker for ingredient price lists and supplies the options for
 * migrating them from BX3. CreateImportOptionsFoldersSelectionContext loads the folders of that
 * domain type and seeds ImportSettings.IngredientPricelistSelectedFolders when it is still null.
 * It then wraps each folder with its checked state for the grid. The checkbox handlers edit that
 * same shared folder list, and CreateDataMigrationOptions later passes it, with the batch and
 * parallel flags, to the migrator that CreateDataMigrator builds.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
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
using Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;
using Bestmix.Frontend.ViewModels.Dtos.ImportSettings;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class IngredientPricelistDataMigrationItem : DataMigrationItem<IngredientPricelist>
{
    public GeneralDataMigrationSettings ImportSettings { get; set; }

    public NorrorelObservableCollection<FolderSelectedValueWrapper> IngredientPricelistFolderSelectedValues { get; set; }= new ();

    public IngredientPricelistDataMigrationItem(GeneralDataMigrationSettings importSettings) 
    {
        ImportSettings = importSettings;
        // This item runs without parallelism unless the flag is set again after construction.
        RunInParallel = false;
    }

    public override async Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        // Clearing first avoids duplicate rows when the grid is rebuilt.
        IngredientPricelistFolderSelectedValues.Clear();
        
        // Only folders whose DomainTypeName matches the ingredient price list type are listed.
        var folderListObjects = await viewModel.ApiClient.GetListObjects<ListFolder>(
            ApiFilter.ForField(nameof(Folder.DomainTypeName),
                BestmixDomainType.IngredientPricelist.Name));

        // Seeding happens only when no selection exists, so an earlier choice, even an empty one,
        // survives reopening the grid.
        if (ImportSettings.IngredientPricelistSelectedFolders == null)
        {
            ImportSettings.IngredientPricelistSelectedFolders = InitializeSelectedFolders(folderListObjects);
        }
        
        var ctx = new NorrorelGridContext<FolderSelectedValueWrapper>();

        foreach (var folderListObject in folderListObjects)
        {
            var isSelected = ImportSettings.IngredientPricelistSelectedFolders.Contains(folderListObject.Id);
            // Parent id and sibling position travel with each row so the hierarchical grid can
            // nest and order the folders.
            var folderSelectedValue = new FolderSelectedValueWrapper(folderListObject.ParentId, folderListObject.SiblingPosition, folderListObject.Id, isSelected);
            IngredientPricelistFolderSelectedValues.Add(folderSelectedValue);
        }
        
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayExtendedValue);

        // The lambda re-reads the settings list at each click, so it works on whatever list the
        // setting holds at that moment; sorting is turned off, so rows keep the order in which the
        // folders were loaded.
        ctx.AddFieldCheckBox(BestmixToken.Field_Select, x => x.IsSelected, true,
                x => SelectedChanged(x, ImportSettings.IngredientPricelistSelectedFolders))
            .WithShowHeaderCheckBox()
            .WithHeaderCheckboxChanged(x=> 
            {
                ChangeAllSelected(x, ImportSettings.IngredientPricelistSelectedFolders, IngredientPricelistFolderSelectedValues, ctx);
            }).WithIsSortable(false);
        
        ctx.Items = IngredientPricelistFolderSelectedValues;

        // The grid layout is stored per user under a key for this picker.
        ctx.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.ImportOptions_IngredientPricelistSelectedFolders_GridLayout);
        
        ctx.IsHierarchical = true;

        return ctx;
    }
    
    protected override IDataMigrator<IngredientPricelist>
        CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        => new BX3IngredientPricelistDataMigrator(viewModelFacade);

    protected override IDataMigrationOptions<IngredientPricelist> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        // The flags are copied when this is called, so RunInParallel is false here unless it was
        // changed after construction.
        return new DataMigrationOptions<IngredientPricelist>()
        {
            RunInBatches = RunInBatches,
            RunInParallel = RunInParallel,
            SelectedFolders = ImportSettings.IngredientPricelistSelectedFolders
        };
    }
}
