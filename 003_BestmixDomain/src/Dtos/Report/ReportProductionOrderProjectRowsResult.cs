using System.Collections.Generic;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Report;

/// <summary>
/// Result carrying the lot allocation rows and the quality rows of production order projects.
/// </summary>
public sealed class ReportProductionOrderProjectRowsResult {

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="lotAllocationRows">Project-lot allocation rows.</param>
    /// <param name="poQualityRows">Quality rows.</param>
    public ReportProductionOrderProjectRowsResult(List<ReportPOProjectLotAllocationRow> lotAllocationRows, List<ReportPOProjectPOQualityRow> poQualityRows) {
        // Both lists are stored as given, without copying or a null check.
        this.LotAllocationRows = lotAllocationRows;
        this.POQualityRows = poQualityRows;
    }

    /// <summary>
    /// Flat project-lot allocation rows.
    /// </summary>
    public List<ReportPOProjectLotAllocationRow> LotAllocationRows { get; set; }
    /// <summary>
    /// Flat quality rows.
    /// </summary>
    public List<ReportPOProjectPOQualityRow> POQualityRows { get; set; }
}
