using System.Text.RegularExpressions;
using Bestmix.Domain.DataMigration.Helpers;
using Bestmix.Domain.Dtos.DataMigration;
using Xunit;

namespace Bestmix.Tests.DataMigration;

/// <summary>
/// Imported equations are rewritten by the translation mappings; a mapping marked for sync only is
/// left out of an import, and one marked for import only out of a sync.
/// </summary>
public class ImportEquationInterpreterTests
{
    private static readonly List<TranslationMappingRegex> Mappings =
    [
        new() { ToMatch = new Regex("Ash"), ReplaceWith = "Ashes" },
        new() { ToMatch = new Regex("Fat"), ReplaceWith = "Lipid", UseInImport = false, UseInSync = true },
    ];

    [Fact]
    public void ImportAppliesOnlyTheImportMappings()
    {
        var result = new ImportEquationInterpreter().InterpretEquationWithRegex("Ash + Fat", Mappings, "Recipe");

        Assert.Equal("Ashes + Fat", result);
    }

    [Fact]
    public void SyncAppliesOnlyTheSyncMappings()
    {
        var result = new ImportEquationInterpreter().InterpretEquationWithRegex("Ash + Fat", Mappings, "Recipe", useInImport: false, useInSync: true);

        Assert.Equal("Ash + Lipid", result);
    }
}
