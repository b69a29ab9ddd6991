/*
 * Checks how _ImportDefs parses CRLF-separated imports, where a line of the form Alias=Namespace
 * defines an alias. It also checks how UseAlias shortens a full type name with those imports. The
 * ComTypes stub tells UseAlias which short names are COM types, and UseAlias keeps the full name
 * when the short form is one. Aliases added later through Add are also seen by UseAlias.
 */
using System;
using System.Collections.Generic;
using FendaLin.Basic;
using Xunit;

namespace Bestmix.Tests.FendaLinBasic;

public class ImportDefsTests
{
    private sealed class ComTypes : ICOMCallback
    {
        private readonly HashSet<string> _names;
        /// <summary>
        /// Names are matched ignoring case.
        /// </summary>
        public ComTypes(params string[] names) => _names = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
        public bool IsComType(string name) => _names.Contains(name);
    }

    [Fact]
    public void UseAlias_shortens_a_type_name_by_an_imported_namespace()
    {
        var imports = new _ImportDefs("System.Collections\r\nSystem.Collections.Generic");

        // Cutting System.Collections would leave Generic.List. The longer
        // System.Collections.Generic leaves List, and List is what comes back.
        Assert.Equal("List", imports.UseAlias(new ComTypes(), "System.Collections.Generic.List"));
    }

    [Fact]
    public void UseAlias_keeps_the_full_name_when_the_short_one_is_a_COM_type()
    {
        var imports = new _ImportDefs("Scripting");

        Assert.Equal("Scripting.Dictionary", imports.UseAlias(new ComTypes("Dictionary"), "Scripting.Dictionary"));
    }

    [Fact]
    public void UseAlias_only_cuts_an_import_at_a_namespace_boundary()
    {
        var imports = new _ImportDefs("Bestmix.Domain");

        // "Bestmix.Domain" is a text prefix of the name but ends inside DomainObjects rather than
        // at a dot, so the name stays unchanged.
        Assert.Equal("Bestmix.DomainObjects.Formula", imports.UseAlias(new ComTypes(), "Bestmix.DomainObjects.Formula"));
    }

    [Fact]
    public void UseAlias_replaces_the_longest_aliased_prefix()
    {
        var imports = new _ImportDefs("Gen=System.Collections.Generic\r\nSys=System");

        // Both aliases are prefixes of the first name, and Gen covers more of it, so Gen wins.
        // Only Sys matches System.IO.File.
        Assert.Equal("Gen.List", imports.UseAlias(new ComTypes(), "System.Collections.Generic.List"));
        Assert.Equal("Sys.IO.File", imports.UseAlias(new ComTypes(), "System.IO.File"));
    }

    [Fact]
    public void UseAlias_sees_an_alias_added_after_it_was_first_used()
    {
        var imports = new _ImportDefs("Sys=System");
        Assert.Equal("Sys.IO.File", imports.UseAlias(new ComTypes(), "System.IO.File"));

        imports.Add("Dom=Bestmix.Domain");

        Assert.Equal("Dom.Formula", imports.UseAlias(new ComTypes(), "Bestmix.Domain.Formula"));
    }

    [Fact]
    public void Imports_are_kept_once_ignoring_case_and_listed_before_aliases()
    {
        // The two System.IO spellings collapse into the first one, and AddDefault adds the ""
        // entry. Imps holds only the plain imports. ToString prints the plain imports before the
        // aliases and writes no line for "".
        var imports = new _ImportDefs("Gen=System.Collections.Generic\r\nSystem.IO\r\nsystem.io", AddDefault: true);

        Assert.Equal(new[] { "System.IO", "" }, imports.Imps);
        Assert.Equal("Imports System.IO" + Environment.NewLine + "Imports Gen=System.Collections.Generic" + Environment.NewLine, imports.ToString());
    }

    [Fact]
    public void Copy_with_suffix_appends_it_to_each_import_and_turns_the_global_entry_into_the_suffix()
    {
        // "System.IO" becomes "System.IO.File", and the "" entry becomes "File".
        var copy = new _ImportDefs(new _ImportDefs("System.IO", AddDefault: true), "File");

        Assert.Equal(new[] { "System.IO.File", "File" }, copy.Imps);
    }
}
