/*
 * Serves an analysis value's supply figures to expressions and writes evaluated results back.
 * GetValue reads a nutrient's analysis value, preferring its supply value over the plain product
 * value, and adds the enzyme flag and overlay modes. SetValue stores a result only when some input
 * of the expression is itself supplied from an equation; otherwise it clears the target's supply
 * values. The stored value on product is then spread to absolute, dry-matter and
 * reference-nutrient forms using the calculator's base value, dry-matter nutrient and reference
 * nutrient.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Calculation
{
    internal class ExpressionsSupplyAnalysisValue : IExpressionsEntityValue
    {
        private readonly IAnalysisCalculator _analysisCalculator;

        public ExpressionsSupplyAnalysisValue(IAnalysisCalculator analysisCalculator)
        {
            _analysisCalculator = analysisCalculator;
        }

        public Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>
        GetValue(int entityId)
        {
            var analysisValue = _analysisCalculator.GetAnalysisValue(entityId);
            // The plain ValueOnProduct is used when no supply value is set; the cast makes both
            // operands object, so a null supply picks the other one.
            return new Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>
                   (
                analysisValue.SupplyValueOnProduct ?? (object)analysisValue.ValueOnProduct,
                analysisValue?.IsInfluencedByEnzyme ?? false,
                analysisValue?.DisplayValueAbsolute?.OverlayMode ?? default(AnalysisOverlayMode),
                analysisValue?.DisplayValueOnProduct?.OverlayMode ?? default(AnalysisOverlayMode),
                analysisValue?.DisplayValueOnDryMatter?.OverlayMode ?? default(AnalysisOverlayMode),
                analysisValue?.DisplayValueOnReferenceNutrient?.OverlayMode ?? default(AnalysisOverlayMode));
        }

        /// <summary>
        /// Every expression result for this value is treated as a double, whatever the entity.
        /// </summary>
        public Type GetValueType(IHasUserExpression entity) => typeof(double);

        public void SetValue(int entityId, int triggeredEntityId, object value, bool hasExpressions,
                             bool isInfluencedByEnzyme,
                             AnalysisOverlayMode analysisOverlayModeAbsolute,
                             AnalysisOverlayMode analysisOverlayModeOnProduct,
                             AnalysisOverlayMode analysisOverlayModeOnDryMater,
                             AnalysisOverlayMode analysisOverlayModeOnReferenceNutrient, List<int> usedEntityIds)
        {
            var analysis = _analysisCalculator.Analysis;
            var used = false;
            // Scans the expression's inputs; one input supplied from an equation is enough, so the
            // loop stops at the first match.
            foreach (var u in usedEntityIds)
                if (analysis.GetByNutrientId(ReplaceId0(u, triggeredEntityId))?.SupplyFromEquation == true)
                {
                    used = true;
                    break;
                }
            var av = analysis.GetByNutrientId(entityId);
            if (!used)
            {
                if (av != null)
                    av.SupplyValueOnReferenceNutrient = av.SupplyValueOnDryMatter = av.SupplyValueOnProduct = av.SupplyValueAbsolute = null;
            }
            else
            {
                if (av == null) 
                    av = _analysisCalculator.GetAnalysisValue(entityId);
                // A result that isn't a boxed double, for example a boxed int, becomes null here
                // and then clears every supply field.
                av.SupplyValueOnProduct = value as double?;
                if (av.SupplyValueOnProduct == null)
                {
                    av.SupplyValueOnReferenceNutrient =av.SupplyValueOnDryMatter = av.SupplyValueAbsolute = null;
                    return;
                }
                var n = _analysisCalculator.NutrientsById.GetValueForKey(entityId);
                // For ratio nutrients all four forms take the same number, with no base or
                // dry-matter scaling.
                if (n?.IsRatio == true)
                {
                    av.SupplyValueOnReferenceNutrient =av.SupplyValueOnDryMatter = av.SupplyValueAbsolute = av.SupplyValueOnProduct;
                    return;
                }
                // Example: 2 on product with a base value of 1000 gives 2000 absolute; a null base
                // value leaves it null.
                av.SupplyValueAbsolute = av.SupplyValueOnProduct * _analysisCalculator.AnalysisBaseValue;
                av.SupplyValueOnDryMatter = av.SupplyValueOnProduct;
                if (_analysisCalculator.DryMatterNutrientId != null)
                    if (n?.RecalculateDryMatter ?? true)
                    {
                        var dryMatter = analysis.GetByNutrientId(_analysisCalculator.DryMatterNutrientId.Value);
                        av.SupplyValueOnDryMatter = av.SupplyValueOnDryMatter / (dryMatter?.SupplyFromEquation == true ? (dryMatter?.SupplyValueOnProduct) : (dryMatter?.ValueOnProduct));
                    }
                if (_analysisCalculator.ReferenceNutrientId != null && _analysisCalculator.ReferenceNutrientValue!=null)
                {
                    var rn = analysis.GetByNutrientId(_analysisCalculator.ReferenceNutrientId.Value);
                    // Example: 2 on product, reference nutrient at 4 on product and a reference
                    // value of 100 give 50; a missing reference nutrient yields null.
                    av.SupplyValueOnReferenceNutrient = av.SupplyValueOnProduct / (rn?.ValueOnProduct) * _analysisCalculator.ReferenceNutrientValue;
                }
            }
        }

        /// <summary>
        /// An id of 0 in the used list stands for the entity that triggered the evaluation, so [0,
        /// 5] with trigger 12 checks 12 and 5.
        /// </summary>
        private int ReplaceId0(int id, int entityId)
        {
            if (id == 0) return entityId;
            return id;
        }
    }
}
