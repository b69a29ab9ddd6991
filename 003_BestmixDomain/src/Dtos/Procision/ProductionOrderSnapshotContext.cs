/*
 * Describes one snapshot taken of a production order: the time it was taken, the optimization
 * status and a description, all fixed at construction.
 */
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrderSnapshotContext : IHasDomainKey
{
    public ProductionOrderSnapshotContext(DateTime snapshotTime, string optimizationStatus, string description)
    {
        SnapshotTime = snapshotTime;
        OptimizationStatus = optimizationStatus;
        Description = description;
    }

    public DateTime SnapshotTime { get; }

    public string OptimizationStatus { get; }
    
    public string Description { get; }
    /// <summary>
    /// Derived from SnapshotTime on every read, so two contexts with the same time get the same
    /// domain key.
    /// </summary>
    public string DomainKey { get { return OverwritableObject.CreateDomainKey(SnapshotTime); } }
}
