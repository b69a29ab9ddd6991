/*
 * Typed report collection of material-analysis values, created empty or filled from an existing
 * sequence through the base constructor.
 */
using System.Collections.Generic;
using Norrorel.Framework.Reporting;

namespace Bestmix.Domain.Dtos.Report;

public class ReportMaterialAnalysis : ReportValueCollection<ReportMaterialAnalysisValue>
{
	public ReportMaterialAnalysis()
	{
	}

	public ReportMaterialAnalysis(IEnumerable<ReportMaterialAnalysisValue> blobvalues) : base(blobvalues)
	{
	}
}
