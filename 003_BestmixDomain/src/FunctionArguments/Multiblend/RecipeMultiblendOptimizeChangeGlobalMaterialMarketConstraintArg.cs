/*
 * Requests a change to one field of a global market constraint, located by material, concentrate
 * flag, site and dimension. NewValue is an untyped object whose expected type depends on
 * FieldName. Neither is validated here, and all values are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizeChangeGlobalMaterialMarketConstraintArg:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizeChangeGlobalMaterialMarketConstraintArg(NorrorelTypedId materialTypedId, bool isConcentrate, int siteId, int dimensionId, string fieldName, object newValue)
        {
            MaterialTypedId = materialTypedId;
            IsConcentrate = isConcentrate;
            SiteId = siteId;
            DimensionId = dimensionId;
            FieldName = fieldName;
            NewValue = newValue;
        }

        public NorrorelTypedId MaterialTypedId { get; }
        public bool IsConcentrate { get; }
        public int SiteId { get; }
        public int DimensionId { get; }
        public string FieldName { get; }
        public object NewValue { get; }
    }
}
