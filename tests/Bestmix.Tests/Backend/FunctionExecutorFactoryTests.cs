using Norrorel.Framework.Backend.Common;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.FunctionExecutors.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Backend;

/// <summary>
/// The server finds the executor of an API function by the [ExecutesFunction] on its class.
/// </summary>
// The framework's catalogues and meta model are process-wide and filled once, as at program
// start; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class FunctionExecutorFactoryTests
{
    // The host reads its settings through ConfigurationAppSettings; none are set here.
    public FunctionExecutorFactoryTests() => ConfigurationAppSettings.Initialize(_ => null);

    static FunctionExecutorFactory CreateFactory()
    {
        NorrorelEnumInitializer.InitEnum<NorrorelExceptionCode, NorrorelExceptionCode>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelFunctionPermission, NorrorelFunctionPermission>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelApiFunction, NorrorelApiFunction>("Framework");
        FunctionExecutorFactory.InitializeForAssembly(typeof(FunctionExecutorFactory).Assembly);
        return new FunctionExecutorFactory();
    }

    // The executors are initialised with the server's services, which hold the factory.
    static BackendServices Services(FunctionExecutorFactory factory) =>
        new(null, null, null, null, null, factory, null, null, null, null, null, null, null, null, null);

    [Fact]
    public void ExecutorIsFoundByTheFunctionItsAttributeNames()
    {
        var factory = CreateFactory();

        var services = Services(factory);

        Assert.IsType<DeleteExecutor>(factory.GetFunctionExecutor(NorrorelApiFunction.Delete, services));
        Assert.IsType<Save>(factory.GetFunctionExecutor(NorrorelApiFunction.Save, services));
        Assert.IsType<Validate>(factory.GetFunctionExecutor(NorrorelApiFunction.Validate, services));
    }

    [Fact]
    public void FunctionWithoutExecutor_GivesNoExecutor()
    {
        var factory = CreateFactory();

        Assert.Null(factory.GetFunctionExecutor(NorrorelApiFunction.Open, null));
    }

    [Fact]
    public void SecondAssembly_IsAddedAfterTheFramework()
    {
        var factory = CreateFactory();

        // A host registers its own assembly after the framework's; the framework's executors
        // must not be registered a second time.
        FunctionExecutorFactory.InitializeForAssembly(typeof(FunctionExecutorFactoryTests).Assembly);

        Assert.IsType<DeleteExecutor>(factory.GetFunctionExecutor(NorrorelApiFunction.Delete, Services(factory)));
    }

    [Fact]
    public void EachCallGetsItsOwnExecutor()
    {
        var factory = CreateFactory();

        var services = Services(factory);

        Assert.NotSame(factory.GetFunctionExecutor(NorrorelApiFunction.Save, services), factory.GetFunctionExecutor(NorrorelApiFunction.Save, services));
    }
}
