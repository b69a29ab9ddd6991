/*
 * Requests a change to one field of a global market transfer constraint for a material, located by
 * concentrate flag, site, and the from and to dimensions. It has no transfer type name. NewValue
 * is untyped and read according to FieldName, and nothing compares the two dimensions.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraintArg:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraintArg(NorrorelTypedId materialTypedId, bool isConcentrate, int siteId, int fromDimensionId, int toDimensionId, string fieldName, object newValue)
        {
            MaterialTypedId = materialTypedId;
            IsConcentrate = isConcentrate;
            SiteId = siteId;
            FromDimensionId = fromDimensionId;
            ToDimensionId = toDimensionId;
            FieldName = fieldName;
            NewValue = newValue;
        }

        public NorrorelTypedId MaterialTypedId { get; }
        public bool IsConcentrate { get; }
        public int SiteId { get; }
        public int FromDimensionId { get; }
        public int ToDimensionId { get; }
        public string FieldName { get; }
        public object NewValue { get; }
    }
}
