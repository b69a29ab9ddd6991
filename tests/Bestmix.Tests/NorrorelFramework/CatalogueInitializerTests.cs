/*
 * Checks how NorrorelEnumInitializer.InitEnum fills catalogue classes, meaning public static
 * fields typed as a framework base. Each field must get an instance named after it, registered so
 * that GetByName returns the same one. Attributes on a field set that instance's properties, and a
 * repeated run keeps the instances. A field already assigned in code is refused, with an error
 * that names it.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

// A catalogue laid out like SharedFunction (003): public static fields typed as the base.
public class TestSharedFunctionCatalogue : NorrorelSharedFunction
{
    /// <summary>
    /// Left null on purpose: InitEnum assigns both fields by reflection.
    /// </summary>
    public static NorrorelSharedFunction RecalculateTestRows;
    public static NorrorelSharedFunction CopyTestRows;
}

// A catalogue laid out like ApiFunction (003): the attributes on each field describe the function.
public class TestApiFunctionCatalogue : NorrorelApiFunction
{
    /// <summary>
    /// ExecutesOnDomainType becomes ForDomainType and NoWorkingCopy sets the flag of the same name.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    [NoWorkingCopy]
    public static NorrorelApiFunction TestRecalculate;
}

public class PresetSharedFunctionCatalogue : NorrorelSharedFunction
{
    /// <summary>
    /// The assignment in code is what InitEnum must refuse.
    /// </summary>
    public static NorrorelSharedFunction Preset = new NorrorelSharedFunction();
}

// The framework's catalogues and meta model are process-wide and filled once, as at program
// start; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class CatalogueInitializerTests
{
    [Fact]
    public void InitEnum_FillsEachStaticFieldWithItsNamedRegisteredValue()
    {
        NorrorelEnumInitializer.InitEnum(typeof(TestSharedFunctionCatalogue), typeof(NorrorelSharedFunction), "Test");

        Assert.NotNull(TestSharedFunctionCatalogue.RecalculateTestRows);
        Assert.Equal("RecalculateTestRows", TestSharedFunctionCatalogue.RecalculateTestRows.Name);
        // The registered value found by name is the same instance as the field.
        Assert.Same(TestSharedFunctionCatalogue.CopyTestRows, NorrorelSharedFunction.GetByName("CopyTestRows"));
        Assert.NotSame(TestSharedFunctionCatalogue.RecalculateTestRows, TestSharedFunctionCatalogue.CopyTestRows);

        // A second run for the same catalogue changes nothing.
        var before = TestSharedFunctionCatalogue.RecalculateTestRows;
        NorrorelEnumInitializer.InitEnum(typeof(TestSharedFunctionCatalogue), typeof(NorrorelSharedFunction), "Test");
        // The repeated run kept the instance from the first run.
        Assert.Same(before, TestSharedFunctionCatalogue.RecalculateTestRows);
    }

    [Fact]
    public void InitEnum_CarriesTheFieldAttributesOfAnApiFunction()
    {
        NorrorelEnumInitializer.InitEnum(typeof(TestApiFunctionCatalogue), typeof(NorrorelApiFunction), "Test");

        Assert.Equal("TestRecalculate", TestApiFunctionCatalogue.TestRecalculate.Name);
        Assert.Equal(typeof(IDomainObject), TestApiFunctionCatalogue.TestRecalculate.ForDomainType);
        Assert.True(TestApiFunctionCatalogue.TestRecalculate.NoWorkingCopy);
        // No attribute here marks the function as queued, so the flag stays false.
        Assert.False(TestApiFunctionCatalogue.TestRecalculate.IsQueuedFunction);
    }

    [Fact]
    public void Sort_OrdersValuesOfOneTypeByAscendingName()
    {
        // Run again so the fields are filled even if this test runs first; the repeated run has
        // been shown to change nothing.
        NorrorelEnumInitializer.InitEnum(typeof(TestSharedFunctionCatalogue), typeof(NorrorelSharedFunction), "Test");
        var values = new List<NorrorelSharedFunction> { TestSharedFunctionCatalogue.RecalculateTestRows, TestSharedFunctionCatalogue.CopyTestRows };

        // Ordering is by ascending Name, so CopyTestRows comes before RecalculateTestRows whatever
        // their order in the list.
        values.Sort();

        Assert.Equal(new[] { "CopyTestRows", "RecalculateTestRows" }, values.Select(x => x.Name));
    }

    [Fact]
    public void InitEnum_RejectsAFieldAssignedInCode()
    {
        var ex = Assert.Throws<ApplicationException>(() =>
            NorrorelEnumInitializer.InitEnum(typeof(PresetSharedFunctionCatalogue), typeof(NorrorelSharedFunction), "Test"));
        // The message names the offending field.
        Assert.Contains("Preset", ex.Message);
    }
}
