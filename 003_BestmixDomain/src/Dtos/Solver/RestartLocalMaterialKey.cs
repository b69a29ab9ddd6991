/*
 * Value-type key of a main formula id, the material's parent formula id and the material id. Under
 * default struct equality, one material under two parent formulas yields two distinct keys.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Solver;

public struct RestartLocalMaterialKey
{
    public RestartLocalMaterialKey(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId materialTypedId)
    {
        MainFormulaTypedId = mainFormulaTypedId;
        MaterialParentFormulaTypedId = materialParentFormulaTypedId;
        MaterialTyped = materialTypedId;
    }

    public NorrorelTypedId MainFormulaTypedId { get; }
    public NorrorelTypedId MaterialParentFormulaTypedId { get; }
    public NorrorelTypedId MaterialTyped { get; }
}
