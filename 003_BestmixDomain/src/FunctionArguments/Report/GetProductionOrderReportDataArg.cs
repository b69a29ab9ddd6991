/*
 * Extends the general report data argument for production order reports with side-loaded data and
 * a production order project.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Report.ProductionOrder;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public sealed class GetProductionOrderReportDataArg : GetReportDataArg
    {
        /// <summary>
        /// Takes no sub type name and passes null for it, so SubTypeName starts null here and
        /// changes only if a caller sets it later.
        /// </summary>
        public GetProductionOrderReportDataArg(
            string domainTypeName,
            List<int?> entityIds,
            bool isOverviewReport,
            int userId,
            ConfigurationSettings settings,
            IEnumerable<int> reportDefinitionIds,
            int? reportWorkingCopyId,
            HashSet<string> excludedDataSourceCategories)
            : base(
                  domainTypeName,
                  entityIds,
                  isOverviewReport,
                  userId,
                  settings,
                  reportDefinitionIds,
                  reportWorkingCopyId,
                  excludedDataSourceCategories,
                  null)
        {
        }

        /// <summary>
        /// Neither added property is set by the constructor, so both stay null until assigned.
        /// </summary>
        public ProductionOrderReportSideLoadedData SideLoadedData { get; set; }
        
        public ProductionOrderProject Project { get; set; }
    }
}
