/*
 * Builds a ListObjectServerCache over a fake factory whose single repository returns fixed list
 * objects, narrowed only by the requested ids. The test caches one record by id, then reads the
 * whole type from the cache.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Backend.ServerCache;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Backend;

/// <summary>
/// The server's list object cache over a repository that holds a few records of one type.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ListObjectServerCacheTests : IClassFixture<DomainCatalogueFixture>
{
    // Answers the list object reads; every other repository call throws.
    class ListRepository(Type type, params IListObject[] records) : InvalidRepository(type), IEntityRepository
    {
        /// <summary>
        /// Honours onlyIds and returns everything when it is null; the filter and fetch mode are
        /// ignored.
        /// </summary>
        public new Task<List<IListObject>> GetListObjects(IEnumerable<int> onlyIds = null, IApiFilter filter = null, EntityFieldMode fetchmode = EntityFieldMode.OnlyAlwaysAvailableFields)
            => Task.FromResult(records.Where(x => onlyIds == null || onlyIds.Contains(x.Id)).ToList());
    }

    class RepositoryFactory(IEntityRepository repository) : IEntityRepositoryFactory
    {
        public IEntityRepository<T> GetRepository<T>() where T : class, IDomainObject => throw new NotSupportedException();
        public IEntityRepository GetRepository(NorrorelDomainType t) => repository;
        public T GetRepositoryByRepositoryInterface<T>() where T : class, IRepository => throw new NotSupportedException();
        public void RegisterBackendServices(IBackendServices backendServices) { }
    }

    [Fact]
    public async Task TypeFirstCachedById_WholeTypeGetGivesAllRecords()
    {
        var repository = new ListRepository(typeof(Allergen), new ListAllergen { Id = 1 }, new ListAllergen { Id = 2 });
        var cache = new ListObjectServerCache(new RepositoryFactory(repository));

        // Caches only record 1 of ListAllergen, keyed by type and id.
        await cache.Cache(typeof(ListAllergen), 1);

        // The whole-type read still yields both records, 1 and 2; they are sorted so that the
        // order in which the cache holds them does not matter.
        Assert.Equal([1, 2], cache.Get(typeof(ListAllergen)).Select(x => x.Id).Order());
    }
}
