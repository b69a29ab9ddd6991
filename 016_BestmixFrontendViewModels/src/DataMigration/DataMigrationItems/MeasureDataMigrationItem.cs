/*
 * Configures the import of measures. CreateImportOptionsContext builds a form bound to this item
 * whose folder lookup lists only measure folders. The lookup callback stores the picked id in
 * FolderId, and CreateDataMigrationOptions later passes that id on as the import folder.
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

public class MeasureDataMigrationItem : DataMigrationItem<Measure>
{
    [RequiredField] public int? FolderId { get; set; }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new NorrorelFormContext<MeasureDataMigrationItem>(null)
        {
            Entity = this
        };

        var gridContextList = await viewModel.ApiClient.GetListObjects<ListFolder>(null);

        var treeFolderGrid = viewModel.GridContextBuilder.CreateTreeContext(gridContextList)
            .WithLookupValueMember(x => x.Id);

        treeFolderGrid.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
            NorrorelFilterOperator.Equal, nameof(Measure));

        // The callback writes the chosen id back to FolderId and returns it as an already
        // completed task.
        ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, treeFolderGrid, DisplayWidth.Width300, id =>
        {
            FolderId = id;
            return Task.FromResult(FolderId);
        });

        return ctx;
    }

    protected override IDataMigrationOptions<Measure> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrationOption = base.CreateDataMigrationOptions(viewModelFacade);
        // FolderId must be set by this point; if it is null, Value throws
        // InvalidOperationException.
        dataMigrationOption.ImportFolder = new Folder { Id = FolderId!.Value };
        return dataMigrationOption;
    }

    protected override IDataMigrator<Measure> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        // The BX3 migrator is returned whatever the migration type is.
        return new BX3MeasureDataMigrator(viewModelFacade);
    }
}
