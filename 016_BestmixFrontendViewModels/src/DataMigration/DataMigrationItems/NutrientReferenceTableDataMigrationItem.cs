/*
 * Configures the import of nutrient reference tables. The options form is bound to this item and
 * offers one folder lookup, limited to folders of that domain type. The lookup callback keeps
 * FolderId up to date, and CreateDataMigrationOptions copies it into the options as the import
 * folder. Only a BX3 migrator is created, for any migration type.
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

public class NutrientReferenceTableDataMigrationItem : DataMigrationItem<NutrientReferenceTable>
{
    [RequiredField] public int? FolderId { get; set; }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new NorrorelFormContext<NutrientReferenceTableDataMigrationItem>(null)
        {
            Entity = this
        };

        // Folder list objects are fetched each time the form is built; the grid's FixedFilter
        // below narrows them to this domain type.
        var gridContextList = await viewModel.ApiClient.GetListObjects<ListFolder>(null);

        var treeFolderGrid = viewModel.GridContextBuilder.CreateTreeContext(gridContextList)
            .WithLookupValueMember(x => x.Id);

        treeFolderGrid.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
            NorrorelFilterOperator.Equal, nameof(NutrientReferenceTable));

        ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, treeFolderGrid, DisplayWidth.Width300, id =>
        {
            FolderId = id;
            return Task.FromResult(FolderId);
        });

        return ctx;
    }

    protected override IDataMigrationOptions<NutrientReferenceTable> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrationOption = base.CreateDataMigrationOptions(viewModelFacade);
        // A folder must be chosen before options are built, since Value throws on a null FolderId.
        dataMigrationOption.ImportFolder = new Folder { Id = FolderId!.Value };
        return dataMigrationOption;
    }

    protected override IDataMigrator<NutrientReferenceTable> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3NutrientReferenceTableDataMigrator(viewModelFacade);
    }
}
