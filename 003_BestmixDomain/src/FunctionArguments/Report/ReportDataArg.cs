/*
 * Holds a named piece of report data as a JSON string with its type name and an overview flag, the
 * same pair ReportDataTypeProvider.GetType takes to resolve a type.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public class ReportDataArg : CustomFunctionArgument
    {
        public ReportDataArg(
            string name,
            string domainTypeName,
            string json,
            bool isOverviewReport)
        {
            Name = name;
            // The domainTypeName parameter is stored under TypeName.
            TypeName = domainTypeName;
            Json = json;
            IsOverviewReport = isOverviewReport;
        }

        public string Name { get; set; }

        public string TypeName { get; set; }

        public string Json { get; set; }

        public bool IsOverviewReport { get; set; }
    }
}
