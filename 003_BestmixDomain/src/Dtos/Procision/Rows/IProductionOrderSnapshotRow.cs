/*
 * Snapshot table row for production orders, shaped like the multiblend snapshot row but with its
 * own nullable display sequence and production-order snapshot values.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Solver;

namespace Bestmix.Domain.Dtos.Procision.Rows;

public interface IProductionOrderSnapshotRow
{
    string Description { get; set; }
    bool IsTopRow { get; set; }
    List<string> CustomColors { get; set; }
    double? DisplaySequence { get; set; }
    List<ProductionOrderSnapshotValue> SnapshotValues { get; set; }
}
