using System.Reflection;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.ImportExport.Business.SharedFunctionExecutors.Exports;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Xunit;

namespace Bestmix.Tests.ImportExportBusiness;

/// <summary>
/// Fills the catalogues as the client does at start-up (tracker, enums, meta model of
/// Bestmix.Domain), then registers the export executors from the assembly the client loads by name.
/// </summary>
public class ExportExecutorFixture
{
    static ExportExecutorFixture()
    {
        NorrorelTracker.InitializeForTesting();
        NorrorelEnumInitializer.InitDomainEnumsForAssembly(typeof(BestmixDomainType).Assembly);
        NorrorelMetaModelInitializer.InitMetaModelFromAssembly(typeof(BestmixDomainType).Assembly);
        SharedFunctionExecutorFactory.InitializeForAssembly(Assembly.Load("Bestmix.ImportExport.Business"));
    }

    /// <summary>
    /// The services an executor runs with, as the client builds them; only the context and the API
    /// are given here.
    /// </summary>
    public static SharedBusinessServices Services(INorrorelContext context, ICanExecuteTypedApiFunction api = null) =>
        new(new SharedFunctionExecutorFactory(), api, null, context, null, null, null);

    public static Configuration ExportConfiguration() => new() { Settings = new ConfigurationSettings() };
}

// The catalogues are process-wide; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class ExportExecutorTests : IClassFixture<ExportExecutorFixture>
{
    [Fact]
    public void EachExportFunctionReachesItsExecutor()
    {
        var factory = new SharedFunctionExecutorFactory();
        var services = ExportExecutorFixture.Services(new NorrorelClientContext());

        Assert.IsType<ExportMultiblend>(factory.GetSharedFunctionExecutor(SharedFunction.ExportMultiblend, services));
        Assert.IsType<ExportProductionOrders>(factory.GetSharedFunctionExecutor(SharedFunction.ExportProductionOrders, services));
        Assert.IsType<ExportProductionOrdersForProject>(factory.GetSharedFunctionExecutor(SharedFunction.ExportProductionOrdersForProject, services));
    }

    [Fact]
    public async Task OnAServer_TheExportsRefuseToRun()
    {
        // The shared states travel as in-memory objects, which a server never receives.
        var serverContext = new NorrorelServerContext();
        serverContext.SetupApplicationSettingsCaching(() => Task.FromResult(Enumerable.Empty<IDomainObject>()));
        var services = ExportExecutorFixture.Services(serverContext);

        foreach (var function in new[] { SharedFunction.ExportMultiblend, SharedFunction.ExportProductionOrders, SharedFunction.ExportProductionOrdersForProject })
        {
            var exception = await Assert.ThrowsAsync<NorrorelException>(() =>
                services.ExecuteSharedFunction(function, ExportExecutorFixture.ExportConfiguration(), new FunctionArgument { PassThroughObject = new object(), Json = "{}" }));

            Assert.Contains("client side", exception.Message);
        }
    }

    [Fact]
    public async Task AnExportWithoutFailures_ReportsSuccess()
    {
        // The client's services with its unit system, which the production order export reads first.
        var services = Bestmix.Tests.Business.FormulaOptimizeTests.Services();

        var response = await services.ExecuteSharedFunction(SharedFunction.ExportProductionOrders, ExportExecutorFixture.ExportConfiguration(),
            new FunctionArgument { PassThroughObject = new List<ProductionOrderSharedState>() });

        var result = (ExportResult)response.Result.PassThroughObject;
        Assert.True(result.Success);
        Assert.Empty(result.Log);
    }

    [Fact]
    public async Task WithoutWhatToExport_TheExportsRefuseToRun()
    {
        var services = ExportExecutorFixture.Services(new NorrorelClientContext());

        var noStates = await Assert.ThrowsAsync<NorrorelException>(() =>
            services.ExecuteSharedFunction(SharedFunction.ExportProductionOrders, ExportExecutorFixture.ExportConfiguration(), new FunctionArgument()));
        Assert.Contains("requires", noStates.Message);

        var noProjectState = await Assert.ThrowsAsync<NorrorelException>(() =>
            services.ExecuteSharedFunction(SharedFunction.ExportProductionOrdersForProject, ExportExecutorFixture.ExportConfiguration(), new FunctionArgument()));
        Assert.Contains("requires ProductionOrderProjectSharedState", noProjectState.Message);

        // The multiblend export needs both the shared state and the project as JSON.
        var noProject = await Assert.ThrowsAsync<NorrorelException>(() =>
            services.ExecuteSharedFunction(SharedFunction.ExportMultiblend, ExportExecutorFixture.ExportConfiguration(), new FunctionArgument { PassThroughObject = new object() }));
        Assert.Contains("requires RecipeMultiblend", noProject.Message);
    }
}
