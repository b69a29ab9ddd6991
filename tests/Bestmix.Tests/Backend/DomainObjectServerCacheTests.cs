/*
 * Builds a DomainObjectServerCache over a fake repository factory that hands out one repository
 * for every type. The repository returns its fixed records for the unfiltered list read and
 * ignores any filter, so a filtered result can only come from the cache.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Backend.ServerCache;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Backend;

/// <summary>
/// The server's domain object cache over a repository that holds a few records of one type.
/// </summary>
[Collection("NorrorelCatalogues")]
public class DomainObjectServerCacheTests : IClassFixture<DomainCatalogueFixture>
{
    // Answers the unfiltered list read; every other repository call throws.
    class ListRepository(Type type, params IDomainObject[] records) : InvalidRepository(type), IEntityRepository
    {
        /// <summary>
        /// `new` hides the base method, and re-listing IEntityRepository maps the interface's
        /// GetList to this method; the filter, fetch mode and fields are ignored.
        /// </summary>
        public new Task<List<IDomainObject>> GetList(IApiFilter filter = null, EntityFieldMode fetchmode = EntityFieldMode.OnlyAlwaysAvailableFields, params string[] fields)
            => Task.FromResult(records.ToList());
    }

    class RepositoryFactory(IEntityRepository repository) : IEntityRepositoryFactory
    {
        public IEntityRepository<T> GetRepository<T>() where T : class, IDomainObject => throw new NotSupportedException();
        public IEntityRepository GetRepository(NorrorelDomainType t) => repository;
        public T GetRepositoryByRepositoryInterface<T>() where T : class, IRepository => throw new NotSupportedException();
        public void RegisterBackendServices(IBackendServices backendServices) { }
    }

    [Fact]
    public async Task FilterOnACachedType_RunsOnTheCachedList()
    {
        var repository = new ListRepository(typeof(Allergen), new Allergen { Id = 1, Code = "A" }, new Allergen { Id = 2, Code = "B" });
        var cache = new DomainObjectServerCache(new RepositoryFactory(repository));
        // Fills the cache with both allergens before the filtered read.
        await cache.Cache<Allergen>();

        var filtered = await cache.Cache<Allergen>(ApiFilter.ForField(nameof(Allergen.Code), "B"));

        // The repository would have returned both records, so getting only Id 2 shows the filter
        // was applied to the cached list.
        Assert.Equal([2], filtered.Select(x => x.Id));
    }
}
