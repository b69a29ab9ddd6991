/*
 * Pairs a composite report with a performance log string, both stored exactly as passed to the
 * constructor.
 */
using Norrorel.Framework.Reporting;

namespace Bestmix.Frontend.ViewModels.Dtos.FlashReports
{
	public class CreateReportsResult
	{
		public CreateReportsResult(NorrorelCompositeReport reports, string performanceLog)
		{
			Reports = reports;
			PerformanceLog = performanceLog;
		}

		public NorrorelCompositeReport Reports { get; set; }
		public string PerformanceLog { get; set; }
	}
}
