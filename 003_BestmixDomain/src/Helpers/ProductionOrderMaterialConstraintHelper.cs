/*
 * Converts a material constraint's visual minimum and maximum between three linked forms: a
 * percentage of the production order's allocated quantity, the absolute quantity, and the quantity
 * per batch. The percentage is the stored source. The quantity and batch setters convert back to
 * it and call the percentage setters, which then derive the other two forms. Example with 2000
 * allocated and 4 batches: a minimum of 25 gives quantity 500 and batch 125, and
 * SetVisualMinimumBatch(125) arrives back at 25.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Helpers
{
    public class ProductionOrderMaterialConstraintHelper
    {
        private readonly double _productionOrderVisualAllocatedQuantity;

        public int NumberOfBatches { get; }

        public ProductionOrderMaterialConstraintHelper(int numberOfBatches, double productionOrderVisualAllocatedQuantity)
        {
            NumberOfBatches = numberOfBatches;
            _productionOrderVisualAllocatedQuantity = productionOrderVisualAllocatedQuantity;
        }

        public void SetVisualMinimum(double? value, IHasVisualMinMaxBatchQuantity constraint)
        {
            constraint.VisualMinimum = value;
            // A null value, or an AmountExternalSum constraint, keeps the given percentage but
            // clears quantity and batch.
            if (value is null || constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
            {
                constraint.VisualMinimumQuantity = null;
                constraint.VisualMinimumBatch = null;
            }
            else
            {
                constraint.VisualMinimumQuantity = (constraint.VisualMinimum / 100) * _productionOrderVisualAllocatedQuantity;
                // A NumberOfBatches of zero makes this double division give infinity or NaN rather
                // than throw.
                constraint.VisualMinimumBatch = constraint.VisualMinimumQuantity / NumberOfBatches;
            }
        }

        public void SetVisualMaximum(double? value, IHasVisualMinMaxBatchQuantity constraint)
        {
            constraint.VisualMaximum = value;
            if (value is null || constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
            {
                constraint.VisualMaximumQuantity = null;
                constraint.VisualMaximumBatch = null;
            }
            else
            {
                constraint.VisualMaximumQuantity = (constraint.VisualMaximum / 100) * _productionOrderVisualAllocatedQuantity;
                constraint.VisualMaximumBatch = constraint.VisualMaximumQuantity / NumberOfBatches;
            }
        }

        /// <summary>
        /// The quantity is the edited value; the percentage and the per-batch value follow from it.
        /// </summary>
        public void SetVisualMinimumQuantity(double? value, IHasVisualMinMaxBatchQuantity constraint)
        {
            // Null stays null through the lifted arithmetic and then clears quantity and batch; an
            // allocated quantity of zero gives infinity or NaN.
            SetVisualMinimum(value / _productionOrderVisualAllocatedQuantity * 100, constraint);
        }

        public void SetVisualMinimumBatch(double? value, IHasVisualMinMaxBatchQuantity constraint)
        {
            // Batch goes to quantity first, so the conversion back to a percentage lives in one
            // place; for example, 125 per batch times 4 batches is 500.
            SetVisualMinimumQuantity(value * NumberOfBatches, constraint);
        }

        public void SetVisualMaximumQuantity(double? value, IHasVisualMinMaxBatchQuantity constraint)
        {
            SetVisualMaximum(value / _productionOrderVisualAllocatedQuantity * 100, constraint);
        }

        public void SetVisualMaximumBatch(double? value, IHasVisualMinMaxBatchQuantity constraint)
        {
            SetVisualMaximumQuantity(value * NumberOfBatches, constraint);
        }

        public static NorrorelTranslateToken GetTranslatedConstraintType(string constraintTypeName, string referenceExternalConstraintDescription)
        {
            // The name is resolved through DratavikVisualMaterialConstraintType. Only
            // AmountExternalSum gets a field token filled with the reference description; every
            // other type uses its own TranslateToken.
            var constraintType = DratavikVisualMaterialConstraintType.GetByName(constraintTypeName);

            var constraintTypeTranslated = constraintType.Name switch
            {
                "AmountExternalSum" => BestmixToken.Field_AmountExternalSum.WithParams(referenceExternalConstraintDescription),
                _ => constraintType.TranslateToken,
            };

            return constraintTypeTranslated;
        }
    }
}
