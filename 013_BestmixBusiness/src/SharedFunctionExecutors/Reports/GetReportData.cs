/*
 * Gets report data for the entity through the shared report helper and returns it as JSON. Each
 * report becomes a ReportDataArg carrying its name, type name and overview flag. Its data is
 * serialised on its own into a JSON string, so the data sits nested as a string inside the outer
 * JSON object.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Reports;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.FunctionArguments.Report;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Reports;

[ExecutesSharedFunction("GetReportData")]
public class GetReportData : BestmixSharedFunctionExecutor<IDomainObject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var getReportDataFromEntity = new GetReportDataFromEntitySharedHelper(BusinessServices);
        var reportData = (await getReportDataFromEntity.GetReportDataFromEntity(Entity, args))
            .Select(x => new ReportDataArg(x.Name, x.TypeName, JsonExtensions.ToJson(x.Data), x.IsOverviewReport));

        return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(reportData));
    }
}
