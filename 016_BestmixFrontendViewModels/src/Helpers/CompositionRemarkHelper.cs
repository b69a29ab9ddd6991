/*
 * Prunes a formula's composition remarks so that only those matching a current material constraint
 * remain, and adds none. SyncCompositionRemarksInFormula chooses which remarks to compare with
 * which constraints based on the formula kind. The private helper then removes each unmatched
 * remark from the formula's own FormulaCompositionRemark collection. A recipe checks every remark,
 * while a ration checks its non-concentrate and concentrate remarks separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public static class CompositionRemarkHelper
    {
        public static void SyncCompositionRemarksInFormula(Formula formula)
        {
            // Formulas without a dimension, or using the dimension's material constraints, keep
            // all remarks unchanged.
            if (formula.FormulaDimension != null && !formula.UseDimensionMaterialConstraints)
            {
                if (formula is Recipe recipe)
                {
                    SyncComposotionRemarksWithComposition(recipe, recipe.FormulaCompositionRemark, recipe.MaterialConstraints);
                }
                if (formula is Ration ration)
                {
                    //Also do final ration composition
                    SyncComposotionRemarksWithComposition(ration, ration.FormulaCompositionRemark.Where(x => !x.IsConcentrate), ration.MaterialConstraints);
                    //If it is a concentrate formula: Do concentrate analysis
                    if (ration.FormulateAsConcentrate)
                    {
                        // Only the first included sub-recipe flagged as concentrate supplies the
                        // concentrate constraints; if none exists, the concentrate remarks are left as they are.
                        var concentrate = ration.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
                        if (concentrate != null)
                            SyncComposotionRemarksWithComposition(ration, ration.FormulaCompositionRemark.Where(x => x.IsConcentrate), concentrate.MaterialConstraints);
                    }
                }
                
            }   
        }

        private static void SyncComposotionRemarksWithComposition(
            Formula formula,
            IEnumerable<CompositionRemarkValue> existingRemarks,
            IEnumerable<MaterialConstraint> materialConstraints)
        {
            // Keys pair a material id with the concentrate flag, and product constraints are keyed
            // by their ProductMaster id instead of their own id.
            var validKeys = materialConstraints
                .Select(x => x.IsProduct
                    ? (NorrorelTypedId.Create(BestmixDomainType.ProductMaster, (int?)((ListProduct)(object)x.Material).ProductMasterId), x.IsConcentrate)
                    : (x.MaterialTypedId, x.IsConcentrate))
                .ToHashSet();
                
            // The copy is required because existingRemarks can be a lazy filter over
            // FormulaCompositionRemark, which the loop modifies.
            foreach (var remark in existingRemarks.ToList())
            {
                // Example: a remark (A, not concentrate) checked against the keys {(A,
                // concentrate)} has no match and is removed.
                if (!validKeys.Contains((remark.MaterialTypedId, remark.IsConcentrate)))
                {
                    formula.FormulaCompositionRemark.Remove(remark);
                }
            }
        }
    }
}
