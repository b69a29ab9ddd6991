/*
 * Checks _ModuleInfo, which maps a script position (line, offset) onto the generated source and
 * can rearrange script text into generated order. The object is built either from the tables
 * directly or by reading them out of generated source text. MapLocation rewrites both ref
 * arguments in place. These tests expect 2 back for a mapped position, and 0 with both arguments
 * zeroed for a position that falls in no segment.
 */
using FendaLin.Basic;
using Xunit;

namespace Bestmix.Tests.FendaLinBasic;

/// <summary>
/// A script of three lines starting at 0, 8 and 20 is generated into lines starting at 0, 10 and 25,
/// two hidden lines above them; each script line maps onto its generated line as one segment.
/// </summary>
public class ModuleInfoTests
{
    private static readonly int[] LineStarts = { 0, 0, 10, 25 };
    private static readonly int[] ScriptLineStarts = { 0, 0, 8, 20 };
    private static readonly int[] IndexMap = { 0, 0, 8, 8, 10, 12, 20, 25, 10 };

    private static _ModuleInfo Module() => new _ModuleInfo(1, "Main", 2, LineStarts, ScriptLineStarts, IndexMap);

    [Theory]
    [InlineData(1, 5, 3, 5)]
    [InlineData(2, 3, 4, 3)]
    [InlineData(3, 4, 5, 4)]
    public void MapLocation_moves_a_script_position_to_the_generated_line_below_the_hidden_lines(int line, int offset, int expectedLine, int expectedOffset)
    {
        var module = Module();

        Assert.Equal(2, module.MapLocation(ref line, ref offset));
        Assert.Equal((expectedLine, expectedOffset), (line, offset));
    }

    [Fact]
    public void MapLocation_keeps_working_for_earlier_lines_after_mapping_the_last_one()
    {
        var module = Module();
        int line = 3, offset = 9;
        module.MapLocation(ref line, ref offset);

        line = 1; offset = 0;
        module.MapLocation(ref line, ref offset);

        Assert.Equal((3, 0), (line, offset));
    }

    [Fact]
    public void MapLocation_zeroes_a_position_outside_any_segment()
    {
        var module = new _ModuleInfo(1, "Main", 2, LineStarts, ScriptLineStarts, new[] { 0, 0, 4, 20, 25, 10 });
        int line = 2, offset = 1;

        Assert.Equal(0, module.MapLocation(ref line, ref offset));
        Assert.Equal((0, 0), (line, offset));
    }

    [Fact]
    public void Tables_are_read_from_the_last_module_info_call_in_the_generated_source()
    {
        // The source holds two __zCreateModuleInfo( calls. The first has no tables, and only the
        // last one is read; its numbers match the arrays above.
        var source = "__zCreateModuleInfo(\r\nold\r\n" +
                     "code\r\n__zCreateModuleInfo(\r\n1,\r\n\"Main\",\r\n2,\r\n[0,0,10,25],\r\n[0,0,8,20],\r\n[0,0,8,8,10,12,20,25,10])\r\n";
        var module = new _ModuleInfo(1, "Main", source);
        int line = 2, offset = 3;

        module.MapLocation(ref line, ref offset);

        Assert.Equal((4, 3), (line, offset));
    }

    [Fact]
    public void ApplyReverseEdits_puts_the_script_segments_in_generated_order()
    {
        // With no hidden lines, "abc" (script 0, length 3) goes to generated 6 and "defg" (script
        // 3, length 4) goes to generated 0.
        var module = new _ModuleInfo(1, "Main", 0, LineStarts, ScriptLineStarts, new[] { 0, 6, 3, 3, 0, 4 });

        Assert.Equal("defgabc", module.ApplyReverseEdits("abcdefg"));
    }
}
