/*
 * Value-type key of formula id, nutrient id and constraint type name. Default struct equality
 * compares the name string by value, case-sensitively.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Solver;

public struct RestartLocalNutrientKey
{
    public RestartLocalNutrientKey(NorrorelTypedId formulaTypedId, int nutrientId, string constraintTypeName)
    {
        FormulaTypedId = formulaTypedId;
        NutrientId = nutrientId;
        ConstraintTypeName = constraintTypeName;
    }

    public NorrorelTypedId FormulaTypedId { get; }
    public int NutrientId { get; }
    public string ConstraintTypeName { get; }
}
