/*
 * Extends the general report data argument for livestock feeding reports by adding side-loaded
 * data, while every constructor argument, subTypeName included, is handed unchanged to the base.
 */
using System.Collections.Generic;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public sealed class GetLivestockFeedingReportDataArg : GetReportDataArg
    {
        public GetLivestockFeedingReportDataArg(
            string domainTypeName,
            List<int?> entityIds,
            bool isOverviewReport,
            int userId,
            ConfigurationSettings settings,
            IEnumerable<int> reportDefinitionIds,
            int? reportWorkingCopyId,
            HashSet<string> excludedDataSourceCategories,
            string subTypeName)
            : base(
                  domainTypeName,
                  entityIds,
                  isOverviewReport,
                  userId,
                  settings,
                  reportDefinitionIds,
                  reportWorkingCopyId,
                  excludedDataSourceCategories,
                  subTypeName)
        {
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns it after
        /// construction.
        /// </summary>
        public ReportLivestockFeedingSideLoadedData SideLoadedData { get; set; }
    }
}
