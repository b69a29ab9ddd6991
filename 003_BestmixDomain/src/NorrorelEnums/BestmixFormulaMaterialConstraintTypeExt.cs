using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Extension methods for <see cref="BestmixFormulaMaterialConstraintType"/>
    /// </summary>
    public static class BestmixFormulaMaterialConstraintTypeExt
    {
        /// <summary>
        /// Returns true if the constraint is an absolute constraint
        /// </summary>
        public static bool IsAbsoluteConstraint(this BestmixFormulaMaterialConstraintType constraintType)
        {
            // Only the three main absolute kinds; the recipe and concentrate absolute variants
            // return false here.
            return constraintType == BestmixFormulaMaterialConstraintType.Absolute ||
                constraintType == BestmixFormulaMaterialConstraintType.AbsoluteDM ||
                constraintType == BestmixFormulaMaterialConstraintType.AbsoluteRef;
        }

        /// <summary>
        /// Returns true if the constraint is an amount constraint
        /// </summary>
        public static bool IsAmountConstraint(this BestmixFormulaMaterialConstraintType constraintType)
        {
            // Only the plain Amount, AmountDM and AmountRef kinds; recipe, concentrate and
            // external-sum amounts are not counted.
            return constraintType == BestmixFormulaMaterialConstraintType.Amount ||
                constraintType == BestmixFormulaMaterialConstraintType.AmountDM ||
                constraintType == BestmixFormulaMaterialConstraintType.AmountRef;
        }

        /// <summary>
        /// Returns true if the constraint is either percent or a batch constraint
        /// </summary>
        public static bool IsPercentOrBatchConstraint(this BestmixFormulaMaterialConstraintType constraintType)
        {
            // Covers the main percentages, external sum, and every recipe and concentrate kind,
            // including AbsoluteRecipe and AbsoluteConcentrate even though they are absolute.
            return constraintType == BestmixFormulaMaterialConstraintType.Amount ||
                constraintType == BestmixFormulaMaterialConstraintType.AmountDM ||
                constraintType == BestmixFormulaMaterialConstraintType.AmountRef ||
                constraintType == BestmixFormulaMaterialConstraintType.AmountExternalSum ||

                constraintType == BestmixFormulaMaterialConstraintType.AbsoluteRecipe ||
                constraintType == BestmixFormulaMaterialConstraintType.AmountRecipe ||
                constraintType == BestmixFormulaMaterialConstraintType.AmountDMRecipe ||
                constraintType == BestmixFormulaMaterialConstraintType.AmountRefRecipe ||

                constraintType == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate ||
                constraintType == BestmixFormulaMaterialConstraintType.AmountConcentrate;
        }

        /// <summary>
        /// Returns true if the constraint is either absolute or a dm constraint
        /// </summary>
        public static bool IsAbsOrDmConstraint(this BestmixFormulaMaterialConstraintType constraintType)
        {
            // AbsoluteRef is left out, so a reference-based limit returns false.
            return constraintType == BestmixFormulaMaterialConstraintType.Absolute ||
                constraintType == BestmixFormulaMaterialConstraintType.AbsoluteDM;
        }

        /// <summary>
        /// Returns true if the constraint is a main constraint
        /// </summary>
        public static bool IsMainConstraint(this BestmixFormulaMaterialConstraintType constraintType)
        {
            // True only for the six plain kinds above, never for recipe, concentrate or
            // external-sum variants.
            return constraintType.IsAbsoluteConstraint() || constraintType.IsAmountConstraint();
        }
    }
}
