/*
 * Loads packaging materials through the general article query, fetches article descriptions
 * alongside it, attaches descriptions by parent Id and imports the materials. Both queries run
 * concurrently.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DataMigration.BX3;

using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3PackagingMaterialDataMigrator : DataMigratorBase<PackagingMaterial, BX3PackagingMaterial>
{
    public BX3PackagingMaterialDataMigrator(IDataMigrationSettings importSettings) : base(importSettings) { }

    public override async Task DoDataMigration(IDataMigrationOptions<PackagingMaterial> options)
    {
        // The article query is shared with other article kinds; here @Packaging is bound to 1, and
        // the further arguments passed are null, null and false.
        Task<List<BX3PackagingMaterial>> getPackagingMaterialsTask = ExportFromSQL<BX3PackagingMaterial>(BX3SQL.BX3Article, command => command.Parameters.AddWithValue("@Packaging", 1), null, false);
        Task<List<BX3Description>> getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3ArticleDescription, null, null, false);

        await Task.WhenAll(getPackagingMaterialsTask,
                           getDescriptionsTask);

        var packagingMaterials = await getPackagingMaterialsTask;

        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

        foreach (var packagingMaterial in packagingMaterials)
        {
            packagingMaterial.Descriptions = descriptionsById[packagingMaterial.Id].ToList();
        }

        await ImportInBestmix(packagingMaterials, options);
    }
}
