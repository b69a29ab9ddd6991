using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.FunctionExecutors.Common;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Backend;

/// <summary>
/// The server finds the executor of an API function by the [ExecutesFunction] on its class.
/// </summary>
public class FunctionExecutorFactoryTests
{
    static FunctionExecutorFactory CreateFactory()
    {
        NorrorelEnumInitializer.InitEnum<NorrorelExceptionCode, NorrorelExceptionCode>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelFunctionPermission, NorrorelFunctionPermission>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelApiFunction, NorrorelApiFunction>("Framework");
        FunctionExecutorFactory.InitializeForAssembly(typeof(FunctionExecutorFactory).Assembly);
        return new FunctionExecutorFactory();
    }

    [Fact]
    public void ExecutorIsFoundByTheFunctionItsAttributeNames()
    {
        var factory = CreateFactory();

        Assert.IsType<DeleteExecutor>(factory.GetFunctionExecutor(NorrorelApiFunction.Delete, null));
        Assert.IsType<Save>(factory.GetFunctionExecutor(NorrorelApiFunction.Save, null));
        Assert.IsType<Validate>(factory.GetFunctionExecutor(NorrorelApiFunction.Validate, null));
    }

    [Fact]
    public void FunctionWithoutExecutor_GivesNoExecutor()
    {
        var factory = CreateFactory();

        Assert.Null(factory.GetFunctionExecutor(NorrorelApiFunction.Open, null));
    }

    [Fact]
    public void EachCallGetsItsOwnExecutor()
    {
        var factory = CreateFactory();

        Assert.NotSame(factory.GetFunctionExecutor(NorrorelApiFunction.Save, null), factory.GetFunctionExecutor(NorrorelApiFunction.Save, null));
    }
}
