/*
 * Drives _DynamicArray and _DynamicStructure through C# dynamic binding: conversions, reads and
 * writes by member or index, and ToString. Both wrappers are built with null as their first
 * argument.
 */
using System;
using FendaLin.Basic;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

namespace Bestmix.Tests.FendaLinBasic;

public class DynamicWrapperTests
{
    [Fact]
    public void DynamicArray_converts_back_to_the_array_it_wraps()
    {
        var values = new object[] { "a", 2, 3.5 };
        dynamic wrapped = new _DynamicArray(null, values);

        // Each implicit conversion is bound at run time by the wrapper, which hands back the very
        // array it wraps.
        Array asArray = wrapped;
        object[] asObjects = wrapped;

        Assert.Same(values, asArray);
        Assert.Same(values, asObjects);
    }

    [Fact]
    public void DynamicArray_refuses_a_conversion_to_a_non_array_type()
    {
        dynamic wrapped = new _DynamicArray(null, new object[] { "a" });

        // There is no conversion to string, so the runtime binder throws.
        Assert.Throws<RuntimeBinderException>(() => { string text = wrapped; });
    }

    [Fact]
    public void DynamicStructure_names_values_and_reads_them_by_member_or_index_ignoring_case()
    {
        // The space-separated names are paired with the values by position, giving Code = "F1" and
        // Value = 5.
        dynamic structure = new _DynamicStructure(null, "Code Value", new object[] { "F1", 5 });

        // Assigning a name the structure lacks adds it, and ToString lists it after the named
        // values.
        structure.extra = 7;

        Assert.Equal("F1", (string)structure.code);
        Assert.Equal(5, (int)structure["VALUE"]);
        Assert.Equal("{Code=F1, Value=5, extra=7}", structure.ToString());
    }

    [Fact]
    public void DynamicStructure_reads_unknown_names_as_null_and_drops_writes_with_two_indexes()
    {
        dynamic structure = new _DynamicStructure(null, "Code", new object[] { "F1" });

        // A write with two indexes is dropped, so Code keeps "F1", and a read with two indexes
        // gives null.
        structure["Code", 1] = "other";

        Assert.Null(structure.Missing);
        Assert.Null(structure["Code", 1]);
        Assert.Equal("F1", (string)structure.Code);
    }

    [Fact]
    public void DynamicStructure_with_more_names_than_values_throws()
    {
        // There are two names but only one value, so pairing the second name runs off the end of
        // the value array.
        Assert.Throws<IndexOutOfRangeException>(() => new _DynamicStructure(null, "Code Value", new object[] { "F1" }));
    }
}
