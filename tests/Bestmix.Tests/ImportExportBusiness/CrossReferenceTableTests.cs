/*
 * Checks that SharedImportExportHelper.GetCrossReferenceTables fetches the tables named by the
 * configuration settings. TableServer stands in for the API: it records each call and answers with
 * the JSON of its stored tables whose ids were asked for. One test expects a single BatchGetByIds
 * call carrying the configured ids, and a dictionary keyed by id. The other expects no call at all
 * when no table is configured.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.ImportExport.Business.Helpers;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Notifications.Interfaces;
using Xunit;

namespace Bestmix.Tests.ImportExportBusiness;

/// <summary>
/// Every export first loads the cross reference tables its configuration names, which translate
/// the exported codes.
/// </summary>
[Collection("NorrorelCatalogues")]
public class CrossReferenceTableTests : IClassFixture<ExportExecutorFixture>
{
    /// <summary>
    /// Answers BatchGetByIds with the stored tables whose ids were asked for, as JSON.
    /// </summary>
    sealed class TableServer(params CrossReferenceTable[] tables) : ICanExecuteTypedApiFunction
    {
        /// <summary>
        /// One tuple per ExecuteFunction call, in the order received, so a test can count the calls
        /// and see their ids.
        /// </summary>
        public List<(NorrorelApiFunction Function, List<int> Ids)> Calls { get; } = [];

        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null)
        {
            // The requested ids come from the argument's IntListNonNullable, which is where the
            // helper must put them.
            var ids = functionArgument.IntListNonNullable;
            Calls.Add((apiFunction, ids));
            // Ids with no stored table are skipped, so the response holds only matches. The list
            // travels as JSON inside an Ok response.
            return Task.FromResult(FunctionResponse.Ok(new FunctionArgument { Json = tables.Where(x => ids.Contains(x.Id)).ToList().ToJson() }));
        }

        /// <summary>
        /// Both typed overloads throw, so the test fails if the helper calls the API any way other
        /// than through ExecuteFunction.
        /// </summary>
        public Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();

        public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
    }

    [Fact]
    public async Task TheConfiguredTablesAreFetchedInOneCall_ByTheirIds()
    {
        // Table 12 is stored but not configured, so it must not be returned.
        var server = new TableServer(new CrossReferenceTable { Id = 4, Code = "CUSTOMERS" }, new CrossReferenceTable { Id = 9, Code = "SITES" }, new CrossReferenceTable { Id = 12, Code = "OTHER" });
        var helper = new SharedImportExportHelper(ExportExecutorFixture.Services(new NorrorelClientContext(), server));

        // Only the customer table (4) and the site table (9) are configured.
        var tablesById = await helper.GetCrossReferenceTables(new ConfigurationSettings { CustomerCrossReferenceTableId = 4, SiteCrossReferenceTableId = 9 });

        var call = Assert.Single(server.Calls);
        Assert.Equal(NorrorelApiFunction.BatchGetByIds, call.Function);
        // The ids arrive together, customer first and then site.
        Assert.Equal([4, 9], call.Ids);
        Assert.Equal("CUSTOMERS", tablesById[4].Code);
        Assert.Equal("SITES", tablesById[9].Code);
        // A count of two confirms that table 12 stayed out.
        Assert.Equal(2, tablesById.Count);
    }

    [Fact]
    public async Task WithoutConfiguredTables_NothingIsFetched()
    {
        var server = new TableServer();
        var helper = new SharedImportExportHelper(ExportExecutorFixture.Services(new NorrorelClientContext(), server));

        var tablesById = await helper.GetCrossReferenceTables(new ConfigurationSettings());

        Assert.Empty(tablesById);
        // With no configured id the helper makes no API call at all.
        Assert.Empty(server.Calls);
    }
}
