using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Expression;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Entities;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.Helpers.Reports
{
    /// <summary>
    /// Helper class for extracting the individual formula results to the report
    /// </summary>
    public partial class GetReportFormulaDataHelper : IGetReportEntityDataHelper
    {

    }
}
