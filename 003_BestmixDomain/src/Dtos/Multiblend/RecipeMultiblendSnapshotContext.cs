/*
 * Immutable description of one snapshot: its time, the optimization status and description, and
 * whether loaded results were in use.
 */
namespace Bestmix.Domain.Dtos.Multiblend;
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;

public class RecipeMultiblendSnapshotContext : IHasDomainKey
{
    public RecipeMultiblendSnapshotContext(DateTime snapshotTime, string optimizationStatus, string description, bool usesLoadedResults)
    {
        SnapshotTime = snapshotTime;
        OptimizationStatus = optimizationStatus;
        Description = description;
        UsesLoadedResults = usesLoadedResults;
    }

    public DateTime SnapshotTime { get; }
    public string OptimizationStatus { get; }
    public string Description { get; }
    public bool UsesLoadedResults { get; }
    /// <summary>
    /// The key depends on SnapshotTime alone, so two contexts with the same time share a key.
    /// </summary>
    public string DomainKey => OverwritableObject.CreateDomainKey(SnapshotTime);
}
