/*
 * Offers DeclarationCategory records for migration into one chosen folder. Its form holds a folder
 * lookup limited to this domain type, and the lookup's callback stores the choice in FolderId.
 * CreateDataMigrationOptions then copies that id into the options handed to the BX3 migrator.
 * Batching and parallelism keep the base defaults, and ShowCheckBox is turned off.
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

public class DeclarationCategoryDataMigrationItem : DataMigrationItem<DeclarationCategory>
{
    /// <summary>
    /// Marked required, because CreateDataMigrationOptions reads FolderId!.Value, which throws if
    /// it is still null.
    /// </summary>
    [RequiredField]
    public int? FolderId { get; set; }

    public DeclarationCategoryDataMigrationItem()
    {
        ShowCheckBox = false;
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var context = new NorrorelFormContext<DeclarationCategoryDataMigrationItem> { Entity = this };

        var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
        var folderCtx = viewModel.GridContextBuilder.CreateTreeContext(folders).WithLookupValueMember(x => x.Id);
        // Filters the tree to folders whose DomainTypeName is "DeclarationCategory".
        folderCtx.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.EqualTo, nameof(DeclarationCategory));
        context.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderCtx, DisplayWidth.OneThird, id => Task.FromResult(FolderId = id));

        return context;
    }

    protected override IDataMigrator<DeclarationCategory> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        // The migration type is not checked here; every run uses the BX3 category migrator.
        return new BX3DeclarationCategoryDataMigrator(viewModelFacade);
    }

    protected override IDataMigrationOptions<DeclarationCategory> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrationOptions = base.CreateDataMigrationOptions(viewModelFacade);
        // Only the Id is set on the Folder sent with the options.
        dataMigrationOptions.ImportFolder = new Folder
        {
            Id = FolderId!.Value
        };
        
        return dataMigrationOptions;
    }
}
