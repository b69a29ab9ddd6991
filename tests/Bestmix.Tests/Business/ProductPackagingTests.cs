using System.Reflection;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// Products get the packaging of their product master's packaging set (services of FormulaOptimizeTests); the
/// server's repository answers the sets' lookup, with no set for an id whose set is gone.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ProductPackagingTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>The server's services as far as the helper uses them: each call answered by name.</summary>
    public class Server : DispatchProxy
    {
        public Func<string, object> Answer = _ => null;
        protected override object Invoke(MethodInfo targetMethod, object[] args) => Answer(targetMethod.Name);

        public static T Of<T>(Func<string, object> answer)
        {
            var proxy = Create<T, Server>();
            ((Server)(object)proxy).Answer = answer;
            return proxy;
        }
    }

    /// <summary>The server's repositories: the packaging sets' one.</summary>
    sealed class Repositories(IEntityRepository<PackagingSet> sets) : IEntityRepositoryFactory
    {
        public IEntityRepository<T> GetRepository<T>() where T : class, IDomainObject => (IEntityRepository<T>)sets;
        public IEntityRepository GetRepository(NorrorelDomainType t) => throw new NotSupportedException();
        public T GetRepositoryByRepositoryInterface<T>() where T : class, IRepository => throw new NotSupportedException();
        public void RegisterBackendServices(IBackendServices backendServices) { }
    }

    [Fact]
    public async Task AProductWhoseSetIsGoneKeepsItsPackagingAndTheOthersGetTheirs()
    {
        var s = FormulaOptimizeTests.Services();
        var old = s.ListObjectCache;
        // Product 1's master names set 5, which the repository no longer has; product 2's names set 6.
        OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value = new FormulaOptimizeTests.Lists([.. old.Get<ListUnit>(), .. old.Get<ListUnitSystem>(),
            new ListProductMaster { Id = 1, PackagingSetId = 5 }, new ListProductMaster { Id = 2, PackagingSetId = 6 }]);
        var repository = Server.Of<IEntityRepository<PackagingSet>>(name => name == "GetByIds"
            ? Task.FromResult(new List<PackagingSet> { null, new() { Id = 6, Weight = 0.5, WeightUnitId = 1 } }) : null);
        var repositories = new Repositories(repository);
        var backend = Server.Of<IBackendServices>(name => name switch { "get_RepoFactory" => repositories, "CreateSharedBusinessServices" => s, _ => null });
        var services = new BestmixSharedBusinessServices(s);
        var helper = new ProductPackagingHelper(backend, await UnitConverterFactory.BuildUnitConverter(services),
            await UnitConverterFactory.BuildUnitPriceConverter(services), services.WorkingDataSet);
        var products = new[] { new Product { Id = 1, ProductMasterId = 1 }, new Product { Id = 2, ProductMasterId = 2 } };
        var before = products[0].PackagingSetInfo;

        await helper.AddPackagingToProducts(products);

        Assert.Same(before, products[0].PackagingSetInfo);
        Assert.Equal(6, products[1].PackagingSetInfo.PackagingSetId);
    }
}
