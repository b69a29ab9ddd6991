/*
 * Checks that the business assembly's executor classes line up with the shared-function catalogue.
 * Any class carrying the executes-shared-function attribute must resolve to a catalogue function.
 * After the factory is initialised for that assembly, a factory instance must hand back the
 * FormulaOptimize executor for its function. The catalogue fixture is shared through the class
 * fixture and the named collection.
 */
using System.Reflection;
using Bestmix.Business.SharedFunctionExecutors.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The client registers the business assembly's executors at start-up
/// (NorrorelBootStrapperBase: SharedFunctionExecutorFactory.InitializeForAssembly) and finds each by
/// the shared function its attribute names.
/// </summary>
[Collection("NorrorelCatalogues")]
public class SharedFunctionExecutorJoinTests : IClassFixture<DomainCatalogueFixture>
{
    static readonly Assembly Business = typeof(FormulaOptimize).Assembly;

    [Fact]
    public void EveryExecutorNamesASharedFunctionOfTheCatalogue()
    {
        // Collects the full name of each attributed type whose attribute yields no Function, so a
        // failure lists every offending class at once. Types without the attribute give a null
        // attribute and are skipped.
        var unknown = Business.GetTypes()
            .Select(t => (t, a: t.GetCustomAttribute<ExecutesSharedFunctionAttribute>()))
            .Where(x => x.a != null && x.a.Function == null)
            .Select(x => x.t.FullName)
            .ToList();

        Assert.Empty(unknown);
    }

    [Fact]
    public void FactoryHandsOutTheExecutorOfTheFunction()
    {
        // This static call comes first: the new factory instances below find the executor only
        // through what it registered for this assembly.
        SharedFunctionExecutorFactory.InitializeForAssembly(Business);

        var executor = new SharedFunctionExecutorFactory().GetSharedFunctionExecutor(SharedFunction.FormulaOptimize,
            new SharedBusinessServices(new SharedFunctionExecutorFactory(), null, null, new NorrorelClientContext(), null, null, null));

        Assert.IsType<FormulaOptimize>(executor);
    }
}
