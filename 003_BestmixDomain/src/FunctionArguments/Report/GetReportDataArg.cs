/*
 * Base argument for fetching report data. It holds a domain type name and optional sub type name,
 * entity ids, an overview flag, the user id, configuration settings, report definition ids, an
 * optional working copy id and excluded data source categories.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public class GetReportDataArg : CustomFunctionArgument
    {
        /// <summary>
        /// subTypeName defaults to null; the derived arguments either forward their own value or
        /// pass null explicitly.
        /// </summary>
        public GetReportDataArg(
            string domainTypeName,
            List<int?> entityIds,
            bool isOverviewReport,
            int userId,
            ConfigurationSettings settings,
            IEnumerable<int> reportDefinitionIds,
            int? reportWorkingCopyId,
            HashSet<string>
                excludedDataSourceCategories,
            string subTypeName = null)
        {
            DomainTypeName = domainTypeName;
            EntityIds = entityIds;
            IsOverviewReport = isOverviewReport;
            UserId = userId;
            Settings = settings;
            ReportDefinitionIds = reportDefinitionIds;
            ReportWorkingCopyId = reportWorkingCopyId;
            ExcludedDataSourceCategories = excludedDataSourceCategories;
            SubTypeName = subTypeName;
        }

        public string DomainTypeName { get; set; }

        public string SubTypeName { get; set; }

        public bool IsOverviewReport { get; set; }

        public List<int?> EntityIds { get; set; }

        public int UserId { get; set; }

        public ConfigurationSettings Settings { get; set; }

        /// <summary>
        /// Held as an IEnumerable, so a lazy sequence passed in is stored unevaluated and runs
        /// again on each enumeration.
        /// </summary>
        public IEnumerable<int> ReportDefinitionIds { get; set; }

        public int? ReportWorkingCopyId { get; set; }

        public HashSet<string> ExcludedDataSourceCategories { get; set; }
    }
}
