/*
 * Empties the entity's report data by reinitialising its lists. An entity with no report data is
 * left as it is, and the call succeeds either way.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.Reports;

[ExecutesSharedFunction("ClearReportData")]
public class ClearReportData : BestmixSharedFunctionExecutor<IHasReportData>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A completed task is awaited only because the method is async with no real asynchronous
        // work.
        await Task.FromResult(true);

        Entity.ReportData?.InitializeLists();

        return FunctionResponse.Ok();
    }
}
