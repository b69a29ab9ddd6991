/*
 * Offers DeclarationIngredient records for migration into one chosen folder. A folder lookup
 * limited to this domain type stores its choice in FolderId. CreateDataMigrationOptions copies
 * that id and a single false switch into the options for the BX3 declaration-ingredient migrator.
 * The assignment item drives the same migrator with true instead.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Folder = Bestmix.Domain.DomainObjects.Folder;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class DeclarationIngredientDataMigrationItem : DataMigrationItem<DeclarationIngredient>
{
    [RequiredField]
    public int? FolderId { get; set; }

    public DeclarationIngredientDataMigrationItem()
    {
        // No checkbox is shown for this item, as in DeclarationCategoryDataMigrationItem.
        ShowCheckBox = false;
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var context = new NorrorelFormContext<DeclarationIngredientDataMigrationItem> { Entity = this };
        
        var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
        var folderCtx = viewModel.GridContextBuilder.CreateTreeContext(folders).WithLookupValueMember(x => x.Id);
        // Only folders whose DomainTypeName is "DeclarationIngredient" are offered.
        folderCtx.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.EqualTo, nameof(DeclarationIngredient));
        context.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderCtx, DisplayWidth.OneThird, id => Task.FromResult(FolderId = id));
        
        return context;
    }

    protected override IDataMigrator<DeclarationIngredient> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3DeclarationIngredientDataMigrator(viewModelFacade);
    }

    protected override IDataMigrationOptions<DeclarationIngredient> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrationOptions = base.CreateDataMigrationOptions(viewModelFacade);
        // A null FolderId makes .Value throw, so the required folder must be chosen before the
        // run.
        dataMigrationOptions.ImportFolder = new Folder { Id = FolderId!.Value };
        // The single false switch sets this run apart from the assignment item, which passes true
        // to the same migrator.
        dataMigrationOptions.Switches = [false];

        return dataMigrationOptions;
    }
}
