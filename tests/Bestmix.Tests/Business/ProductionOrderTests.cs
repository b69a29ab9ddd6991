/*
 * Runs three production order shared functions through the client-side executor factory, on the
 * context and caches of FormulaOptimizeTests.Services, with a stub API so that server calls are
 * answered in the test. One test picks a product version from a list of validity ranges passed in
 * the argument and copies its values onto the order. Another checks that a save the server refuses
 * comes back as a failed response carrying the server's token. The third builds snapshot
 * comparison rows from two snapshots, where the earlier one lacks a nutrient.
 */
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The production order screen as the client runs it (services of FormulaOptimizeTests): the product version is
/// picked by the production date, a save goes to the server through ProductionOrderSaveEntity, and snapshots are
/// compared side by side.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ProductionOrderTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>The server refusing the save, as its validation does for a code already taken.</summary>
    sealed class Api : ICanExecuteTypedApiFunction
    {
        /// <summary>
        /// Answers only ProductionOrderSaveEntity, with a failed response carrying NotUnique. Any
        /// other function throws NotSupportedException, so an unexpected server call fails the test
        /// loudly instead of getting a default answer.
        /// </summary>
        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null) =>
            apiFunction == ApiFunction.ProductionOrderSaveEntity
                ? Task.FromResult(FunctionResponse.Fail(NorrorelTranslateToken.NotUnique))
                : throw new NotSupportedException(apiFunction.Name);
        /// <summary>
        /// Typed API calls are not expected in these tests, so both overloads throw.
        /// </summary>
        public Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
        public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
    }

    /// <summary>
    /// Builds a new SharedBusinessServices around the stub Api but reuses the list cache, context,
    /// domain object cache and security manager of FormulaOptimizeTests.Services. API calls made by
    /// the executors therefore reach the stub.
    /// </summary>
    static SharedBusinessServices Services()
    {
        var s = FormulaOptimizeTests.Services();
        return new SharedBusinessServices(new SharedFunctionExecutorFactory(), new Api(), s.ListObjectCache, s.Context, s.DomainObjectCache, s.SecurityManager, null);
    }

    [Fact]
    public async Task TheCurrentVersionWithoutEndDateIsPickedForTheProductionDate()
    {
        // Version 1 ran from January till March; version 2 started in March and has no end yet.
        var order = new ProductionOrder { Id = 31, Code = "PO" };
        // Version 1's ValidTill equals version 2's ValidFrom, and the production date passed below
        // falls after version 1 ends, so only version 2 covers it. The evaporation factors differ
        // (1 and 1.05), which shows whose values were copied.
        var versions = new List<ListProduct>
        {
            new() { Id = 1, Code = "P", ValidFrom = new DateTime(2026, 1, 1), ValidTill = new DateTime(2026, 3, 1), FormulaEvaporationFactor = 1 },
            new() { Id = 2, Code = "P", ValidFrom = new DateTime(2026, 3, 1), FormulaEvaporationFactor = 1.05 },
        };

        var response = await Services().ExecuteSharedFunction(SharedFunction.ProductionOrderSetProductUsingValidityDates, order,
            new FunctionArgument { Json = new ProductionOrderSetProductUsingValidityDatesArg(new DateTime(2026, 4, 1), versions).ToJson() });

        Assert.True(response.Success);
        Assert.Equal(2, order.ProductId);
        // A value of 1.05 proves the factor came from the picked version and not from version 1.
        Assert.Equal(1.05, order.ProductEvaporationFactor);
    }

    [Fact]
    public async Task ASaveTheServerRefusesIsReportedAsFailed()
    {
        var order = new ProductionOrder { Id = 31, Code = "PO" };

        // The executor takes its shared state as the pass-through object, so an empty state is
        // enough here. The stub's failure must arrive as the response, not as an exception.
        var response = await Services().ExecuteSharedFunction(SharedFunction.ProductionOrderSaveEntity, order,
            new FunctionArgument { PassThroughObject = new ProductionOrderSharedState(0, []) });

        Assert.False(response.Success);
        // The token is compared by name, as it travels in the response.
        Assert.Equal(NorrorelTranslateToken.NotUnique.Name, response.ReasonFailure.Token);
    }

    [Fact]
    public async Task ANutrientMissingFromAnEarlierSnapshotIsComparedAsBlank()
    {
        // The dry matter limit was added to the order after the first snapshot was taken: only the second holds it.
        static ProductionOrderSnapshotData Snapshot(params SnapshotAnalysisData[] analysis)
        {
            // Only the analysis part of a snapshot matters to this comparison, so the other three
            // parts stay null.
            var data = new ProductionOrderSnapshotAnalysisData();
            data.SnapshotAnalysisData.AddRange(analysis);
            return new ProductionOrderSnapshotData(null, data, null, null);
        }
        static SnapshotAnalysisData Value(int nutrientId, double value) => new(nutrientId, BestmixFormulaNutrientValueType.OnProduct, value, 2);
        // Nutrient 6 is passed as the state's first argument, the same id the second snapshot
        // adds.
        var state = new ProductionOrderSharedState(6, []);
        // The two contexts are added in the same order as the snapshot data below, first the
        // earlier one, then the later one.
        state.Snapshots.SnapshotContexts.AddRange([new(new DateTime(2026, 4, 1, 8, 0, 0), BestmixFormulaOptimizationStatus.Optimal.Name, "1"),
            new(new DateTime(2026, 4, 1, 9, 0, 0), BestmixFormulaOptimizationStatus.Optimal.Name, "2")]);
        // The first snapshot holds only nutrient 5, and the second holds 5 and 6.
        state.Snapshots.SnapshotData.AddRange([Snapshot(Value(5, 0.20)), Snapshot(Value(5, 0.21), Value(6, 0.88))]);

        var response = await Services().ExecuteSharedFunction(SharedFunction.ProductionOrderBuildSnapshotComparisonAnalysisRows, new ProductionOrder { Id = 31 },
            new FunctionArgument { Json = new ProductionOrderBuildSnapshotComparisonAnalysisRowsArg(BestmixSequenceComparisonValue.Value.Name).ToJson(), PassThroughObject = state });

        Assert.True(response.Success);
        // Single() throws if nutrient 6 has no row or more than one. A row must therefore exist
        // even though only one snapshot has the nutrient.
        var dryMatter = response.ResultTo<ProductionOrderSnapshotComparisonAnalysisRowCollection>().Single(x => x.NutrientId == 6);
        // The snapshot without the nutrient gives null, not 0, so a blank is not mistaken for a
        // measured zero.
        Assert.Equal([null, 0.88], dryMatter.SnapshotValues.Select(x => x.Value));
    }
}
