/*
 * Wraps a Ration in the settable Entity property. Every Set method, including both
 * SetRecipeReferenceNutrientValue overloads, has an empty body, so calling them changes nothing.
 */
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers;

public class RationHelper
{
    public Ration Entity { get; set; }

    public RationHelper(Ration entity)
    {
        Entity = entity;
    }

    public void SetTotalWeight(double? arg) { }
    public void SetBatchWeight(double? arg) { }
    public void SetReferenceNutrientValue(double? arg) { }
    public void SetRecipeReferenceNutrientValue(double? arg) { }
    public void SetRecipeReferenceNutrientValue(double? arg, bool calculateAnalysis) { }
}
