/*
 * Value-type key of a main formula id and a material id. Default struct equality compares both
 * properties, so equal pairs match.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Solver;

public struct RestartLocalConsolidatedMaterialKey
{
    public RestartLocalConsolidatedMaterialKey(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialTypedId)
    {
        MainFormulaTypedId = mainFormulaTypedId;
        MaterialTyped = materialTypedId;
    }

    public NorrorelTypedId MainFormulaTypedId { get; }
    public NorrorelTypedId MaterialTyped { get; }
}
