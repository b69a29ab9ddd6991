/*
 * Checks how ExportFormulaProjectConsolidatedMaterialMapper.Map turns per-site limits of one
 * consolidated material into export entries. Every test builds an ExportHelper whose client knows
 * site 1 as S1 and site 2 as S2, and passes IsValidAndLog and LogForProject as the mapper's
 * callbacks. The assertions then read what came back and what those callbacks gathered in _log and
 * _projectLog. The cases are a plain export read back from JSON, a site cross reference table that
 * renames one site and refuses another, and a multi-site export that drops the material when it
 * has no global limits.
 */
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Business.Mappers.Export;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.Helpers;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Session;
using Xunit;

namespace Bestmix.Tests.ImportExportBusiness;

/// <summary>
/// The multiblend export writes each consolidated material with its limits per site, the sites
/// named by their export codes; the file is JSON, which an import reads back.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ConsolidatedMaterialExportTests : IClassFixture<ExportExecutorFixture>
{
    /// <summary>
    /// Gathers every entry that a code lookup hands to IsValidAndLog; xUnit builds a new instance
    /// for each test, so each test starts with it empty.
    /// </summary>
    readonly List<ImportExportLog> _log = [];
    /// <summary>
    /// Records each project-level report, with its key, type name and token, as a tuple so that a
    /// test can compare it in one assertion.
    /// </summary>
    readonly List<(string Key, string TypeName, NorrorelTranslateToken Token)> _projectLog = [];

    /// <summary>
    /// An export helper for a fully authorised user whose client knows the sites S1 and S2.
    /// </summary>
    static ExportHelper ExportHelperWithSites(params CrossReferenceTable[] crossReferenceTables)
    {
        var context = new NorrorelClientContext { Session = new NorrorelSession() };
        // The permission set is set on the same session that the security manager below is built
        // over.
        context.Session.PermissionInfo.PermissionSet = PermissionSet.FullyAuthorized(NorrorelDomain.Bestmix);
        // Site ids 1 and 2 are the ids that Limits refers to, and S1 and S2 are the codes expected
        // in the export when no cross reference table applies.
        var lists = new Bestmix.Tests.Business.FormulaOptimizeTests.Lists(new ListSite { Id = 1, Code = "S1" }, new ListSite { Id = 2, Code = "S2" });
        var services = new SharedBusinessServices(new SharedFunctionExecutorFactory(), null, lists, context, null, new ClientSecurityManager(context, lists), null);

        // The tables are keyed by their Id, which the configuration's SiteCrossReferenceTableId
        // must match (9 in the second test). With no tables the dictionary is empty, and a
        // duplicate id would make ToDictionary throw.
        return new ExportHelper(new BestmixSharedBusinessServices(services), new(crossReferenceTables.ToDictionary(x => x.Id)));
    }

    // As the exporter does: a code lookup is valid when it logged nothing; its entries are kept.
    bool IsValidAndLog(CodeInfo codeInfo)
    {
        _log.AddRange(codeInfo.Log);
        // A lookup counts as valid only when its log is empty. Its entries are kept in either
        // case, so a refused site shows up in _log.
        return codeInfo.Log.Count == 0;
    }

    void LogForProject(string key, string typeName, NorrorelTranslateToken token) => _projectLog.Add((key, typeName, token));

    /// <summary>
    /// Site -1 stands for the global entry, as the first test reads it. Consumption, minimum and
    /// maximum go into the Visual properties that the mapper exports.
    /// </summary>
    static FormulaProjectConsolidatedMaterialConstraint Limits(int siteId, double consumption, double minimum, double maximum) =>
        new("Ingredient", 5, siteId, null) { VisualConsumption = consumption, VisualMinimum = minimum, VisualMaximum = maximum };

    [Fact]
    public async Task TwoSites_AreExportedWithTheirCodesAndLimits_AndReadBack()
    {
        var configuration = new Configuration { Settings = new ConfigurationSettings() };
        // There is one global entry (30, 0, 100) and one entry per site: S1 gets 10, 2, 20 and S2
        // gets 20, 5, 40.
        List<FormulaProjectConsolidatedMaterialConstraint> constraints = [Limits(-1, 30, 0, 100), Limits(1, 10, 2, 20), Limits(2, 20, 5, 40)];

        var exported = await ExportFormulaProjectConsolidatedMaterialMapper.Map("MB1", constraints, configuration, ExportHelperWithSites(), IsValidAndLog, LogForProject, isMultiSite: false);

        // A round trip through ToJson with the export settings and back through FromJson, so the
        // assertions see what an import would read.
        var readBack = exported.ToJson(ImportExportSettings.ExportSettings).FromJson<ImportExportFormulaProjectConsolidatedMaterial>();
        // Without multiple sites the global entry (site -1) is not exported.
        Assert.Null(readBack.GlobalSite);
        // The sites come out in the order of the constraints, and each carries the three numbers
        // of its own Limits call.
        Assert.Collection(readBack.Sites,
            site => { Assert.Equal("S1", site.SiteCode); Assert.Equal(10, site.Consumption); Assert.Equal(2, site.Minimum); Assert.Equal(20, site.Maximum); },
            site => { Assert.Equal("S2", site.SiteCode); Assert.Equal(20, site.Consumption); Assert.Equal(5, site.Minimum); Assert.Equal(40, site.Maximum); });
        // Both site codes resolved, so no lookup logged anything.
        Assert.Empty(_log);
    }

    [Fact]
    public async Task WithACrossReferenceTable_SitesAreExportedUnderTheirRelationCode_AndOneWithoutIsRefused()
    {
        var table = new CrossReferenceTable { Id = 9 };
        table.RelationMappings.Add(new CrossReferenceTableMappingValue { EntityId = 1, RelationCode = "NORTH" });
        // Table 9 is made the site table, and OnlyImportExportWithReferences requires every
        // exported site to have a relation code.
        var configuration = new Configuration { Settings = new ConfigurationSettings { SiteCrossReferenceTableId = 9, OnlyImportExportWithReferences = true } };
        List<FormulaProjectConsolidatedMaterialConstraint> constraints = [Limits(1, 10, 2, 20), Limits(2, 20, 5, 40)];

        var exported = await ExportFormulaProjectConsolidatedMaterialMapper.Map("MB1", constraints, configuration, ExportHelperWithSites(table), IsValidAndLog, LogForProject, isMultiSite: false);

        // Site 1 has a mapping in table 9, so its export code is NORTH instead of S1.
        Assert.Equal("NORTH", exported.Sites[0].SiteCode);
        // Site 2 has no relation code while references are required: its entry is refused and logged.
        Assert.Null(exported.Sites[1]);
        // Exactly one lookup failed, the one for site 2. The entry names the site by its own code,
        // S2, in SubDomainKey.
        var entry = Assert.Single(_log);
        Assert.Equal(BestmixToken.UiLabel_NoMatchRelationTable.Name, entry.TokenName);
        Assert.Equal("S2", entry.SubDomainKey);
    }

    [Fact]
    public async Task OnMultipleSites_AMaterialWithoutGlobalLimits_IsLeftOutAndReported()
    {
        var configuration = new Configuration { Settings = new ConfigurationSettings() };
        // Only per-site limits, with no site -1 entry.
        List<FormulaProjectConsolidatedMaterialConstraint> constraints = [Limits(1, 10, 2, 20), Limits(2, 20, 5, 40)];

        var exported = await ExportFormulaProjectConsolidatedMaterialMapper.Map("MB1", constraints, configuration, ExportHelperWithSites(), IsValidAndLog, LogForProject, isMultiSite: true);

        // The whole material is left out: Map returns null instead of a partial entry.
        Assert.Null(exported);
        // The report is keyed by the multiblend code MB1 under the type name RecipeMultiblend, and
        // it goes to the project log, not to the code lookup log.
        Assert.Equal(("MB1", "RecipeMultiblend", BestmixToken.ErrMsg_MaterialsNotInSyncWithGlobalConstraints), Assert.Single(_projectLog));
    }
}
