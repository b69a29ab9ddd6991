/*
 * Imports a list of domain objects of type T in three stages: the type's entity processor runs a
 * before-hook, the type's repository saves the whole list in one batch, and the processor runs an
 * after-hook, with a timer marking each stage.
 */
using Norrorel.Framework.Backend.EntityProcessors;
using Norrorel.Framework.Backend.ManagerInterfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Backend.Managers;

public class ImportManager<T> : ManagerBase, IImportManager<T> where T : class, IDomainObject
{
    public ImportManager(Backend.Interfaces.IBackendServices backendServices) : base(backendServices)
    {
    }

    public async Task ImportEntities(IList<T> entitiestoImport, bool updateReferentialMappings = true)
    {
        using (var sw = new StopWatchTimer("[ImportManager.ImportEntities(...)] completed", NorrorelTrackCategory.Import))
        {
            var processor = BackendServices.ProcessorFactory.CreateEntityProcessor<T>(BackendServices);
            var repository = BackendServices.RepoFactory.GetRepository<T>();

            await processor.OnBeforeDataMigration(entitiestoImport);
            sw.IntermediateResult("[ImportManager.ImportEntities(...)] after OnBeforeImport");

            // Taken before the save so the after-hook gets the entities that were new on arrival,
            // whatever Save does to IsNew.
            var newEntities = entitiestoImport.Where(x => x.IsNew).ToList();

            // An empty list skips the save, but both processor hooks still run.
            if (entitiestoImport.Count > 0)
            {
                await repository.Save(entitiestoImport); // batch save
                sw.IntermediateResult("[ImportManager.ImportEntities(...)] after Save");
            }
            await processor.OnAfterDataMigration(entitiestoImport, newEntities);
            sw.IntermediateResult("[ImportManager.ImportEntities(...)] after OnAfterImport");
        }
    }

}
