/*
 * Declares an asynchronous fetch of Parametrics for a report, given the argument, the current
 * entity and another entity. The formula report data is optional and defaults to null.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Report;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Reports;

public interface IGetReportEntityDataHelper
{
    Task<Parametrics> GetReportEntityData(
        GetReportDataArg getReportDataArg,
        IDomainObject currentEntity,
        IDomainObject entity,
        FormulaGetReportDataResult formulaReportData = null);
}
