using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Report;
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
