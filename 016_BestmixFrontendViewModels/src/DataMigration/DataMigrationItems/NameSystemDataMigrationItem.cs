/*
 * Configures the import of name systems. A form bound to this item offers a folder lookup limited
 * to name-system folders, and the choice lands in FolderId. The options built afterwards carry
 * that folder as the import target. The migrator is the BX3 one for every migration type.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class NameSystemDataMigrationItem : DataMigrationItem<NameSystem>
{
    [RequiredField] public int? FolderId { get; set; }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new NorrorelFormContext<NameSystemDataMigrationItem>(null)
        {
            Entity = this
        };

        var gridContextList = await viewModel.ApiClient.GetListObjects<ListFolder>(null);

        var treeFolderGrid = viewModel.GridContextBuilder.CreateTreeContext(gridContextList)
            .WithLookupValueMember(x => x.Id);

        // Filtering DomainTypeName on nameof(NameSystem) keeps folders of other domain types out
        // of the tree.
        treeFolderGrid.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
            NorrorelFilterOperator.Equal, nameof(NameSystem));

        // The callback stores the selected id in FolderId and returns it as a completed task,
        // which keeps the item in step with the form.
        ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, treeFolderGrid, DisplayWidth.Width300, id =>
        {
            FolderId = id;
            return Task.FromResult(FolderId);
        });

        return ctx;
    }

    protected override IDataMigrator<NameSystem> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3NameSystemDataMigrator(viewModelFacade);
    }

    protected override IDataMigrationOptions<NameSystem> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrationOption = base.CreateDataMigrationOptions(viewModelFacade);
        // FolderId is read with the null-forgiving operator, so options can only be built after a
        // folder was picked; otherwise Value throws.
        dataMigrationOption.ImportFolder = new Folder { Id = FolderId!.Value};
        return dataMigrationOption;
    }
}
