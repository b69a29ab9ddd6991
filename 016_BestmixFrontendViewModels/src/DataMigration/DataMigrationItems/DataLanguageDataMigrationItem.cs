/*
 * Offers DataLanguage records for migration into one chosen folder. The constructor turns off both
 * batching and parallelism, so ExtendedDescription shows the no-paging label.
 * CreateImportOptionsContext builds a form whose folder lookup writes FolderId.
 * CreateDataMigrationOptions later copies that id into the options passed to the migrator.
 */
using System;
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

public class DataLanguageDataMigrationItem : DataMigrationItem<DataLanguage>
{
    public DataLanguageDataMigrationItem()
    {
        // With RunInBatches false, the base ExtendedDescription takes its first case, the
        // no-paging label, whatever RunInParallel holds.
        RunInBatches = false;
        RunInParallel = false;
    }

    [RequiredField]
    public int? FolderId { get; set; }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var context = new NorrorelFormContext<DataLanguageDataMigrationItem>{ Entity = this };

        var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
        var folderCtx = viewModel.GridContextBuilder.CreateTreeContext(folders).WithLookupValueMember(x => x.Id);
        // Only folders whose DomainTypeName equals "DataLanguage" are offered, so the target
        // folder belongs to this domain type.
        folderCtx.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.EqualTo, nameof(DataLanguage));
        context.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderCtx, DisplayWidth.OneThird, id => Task.FromResult(FolderId = id));

        return context;
    }

    protected override IDataMigrationOptions<DataLanguage> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrationOptions = base.CreateDataMigrationOptions(viewModelFacade);
        // FolderId must be set by now, because a null value makes .Value throw
        // InvalidOperationException. Only the Id is filled in on the Folder.
        dataMigrationOptions.ImportFolder = new Folder { Id = FolderId!.Value };
        return dataMigrationOptions;
    }

    protected override IDataMigrator<DataLanguage> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        // Migration types are matched by their Name string, not by reference; the BX3 type gets
        // the BX3 data-language migrator.
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            return new BX3DatalanguageDataMigrator(viewModelFacade);
        }

        throw new NotImplementedException("Migration type is not yet implemented");
    }
}
