/*
 * Wraps a list of lot-analysis report rows and stores the given list instance without copying it.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Report;

public class ReportLotAnalysisRowsResult
{
	public ReportLotAnalysisRowsResult(List<ReportLotAnalysisRow> lotAnalysisRows)
	{
		LotAnalysisRows = lotAnalysisRows;
	}

	public List<ReportLotAnalysisRow> LotAnalysisRows { get; set; }
}
