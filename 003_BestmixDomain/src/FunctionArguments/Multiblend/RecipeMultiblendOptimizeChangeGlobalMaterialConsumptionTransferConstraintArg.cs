/*
 * Requests a change to one field of a global consumption transfer constraint for a material. The
 * constraint is identified by concentrate flag, transfer type name, site, and the dimensions the
 * transfer goes from and to. NewValue is an untyped object interpreted by FieldName, and no check
 * ties the two. The from and to dimensions may be equal, since nothing compares them.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraintArg:CustomFunctionArgument
    {
        public RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraintArg(NorrorelTypedId materialTypedId, bool isConcentrate, string transferTypeName, int siteId, int fromDimensionId, int toDimensionId, string fieldName, object newValue)
        {
            MaterialTypedId = materialTypedId;
            IsConcentrate = isConcentrate;
            TransferTypeName = transferTypeName;
            SiteId = siteId;
            FromDimensionId = fromDimensionId;
            ToDimensionId = toDimensionId;
            FieldName = fieldName;
            NewValue = newValue;
        }

        public NorrorelTypedId MaterialTypedId { get; }
        public bool IsConcentrate { get; }
        public string TransferTypeName { get; }
        public int SiteId { get; }
        public int FromDimensionId { get; }
        public int ToDimensionId { get; }
        public string FieldName { get; }
        public object NewValue { get; }
    }
}
