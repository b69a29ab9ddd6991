/*
 * Names the production order ids and the single production order project id for a project report;
 * both are set in the constructor and stay publicly settable.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public class CalculatePOProjectReportRowsArg : CustomFunctionArgument
    {
        public CalculatePOProjectReportRowsArg(
            List<int> includedProductionOrdersIds,
            int includedProductionOrderProjectId)
        {
            IncludedProductionOrdersIds = includedProductionOrdersIds;
            IncludedProductionOrderProjectId = includedProductionOrderProjectId;
        }

        public List<int> IncludedProductionOrdersIds { get; set; }
        /// <summary>
        /// The project id is a plain int, so unlike the list it cannot be null.
        /// </summary>
        public int IncludedProductionOrderProjectId { get; set; }
    }
}
