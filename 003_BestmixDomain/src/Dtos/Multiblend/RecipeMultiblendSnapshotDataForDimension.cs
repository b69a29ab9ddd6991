/*
 * Snapshot data for one dimension: recipe constraints per formula typed id, plus multiblend
 * prices. The constraints dictionary is created here and can only be filled, never replaced.
 */
namespace Bestmix.Domain.Dtos.Multiblend;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Snapshot;

public class RecipeMultiblendSnapshotDataForDimension
{
    public RecipeMultiblendSnapshotDataForDimension()
    {
        RecipeConstraintsByFormulaTypedId = new Dictionary<NorrorelTypedId, SnapshotFormulaConstraintsData>();
    }

    public Dictionary<NorrorelTypedId, SnapshotFormulaConstraintsData> RecipeConstraintsByFormulaTypedId { get; }
    public SnapshotMultiblendPricesData MultiblendPricesData { get; set; }
}
