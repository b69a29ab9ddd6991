/*
 * Requests a change to one field of a global material contract constraint, located by material,
 * site and dimension. Unlike the stock and market variants, it carries no concentrate flag.
 * NewValue is an untyped object read according to FieldName, with no validation here.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizeChangeGlobalMaterialContractConstraintArg:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizeChangeGlobalMaterialContractConstraintArg(NorrorelTypedId materialTypedId, int siteId, int dimensionId, string fieldName, object newValue)
        {
            MaterialTypedId = materialTypedId;
            SiteId = siteId;
            DimensionId = dimensionId;
            FieldName = fieldName;
            NewValue = newValue;
        }

        public NorrorelTypedId MaterialTypedId { get; }
        public int SiteId { get; }
        public int DimensionId { get; }
        public string FieldName { get; }
        public object NewValue { get; }
    }
}
