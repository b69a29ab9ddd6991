/*
 * Composition-change row tied to a get-only ListRecipe, adding read-only flags, a template check
 * flag and Visual amounts as percentage, absolute value and quantity.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// Carries the same bases as the ration row, plus IHasPushPullFrameworkValue.
    /// </summary>
    public interface IRecipeChangeCompositionRow :
        IFormulaChangeCompositionRow,
        IHasConstraintTypes,
        IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>,
        IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>,
        IHasImage,
        IHasPushPullFrameworkVisualMinMaxLowerUpperLimit,
        IHasPushPullFrameworkValue
    {
        ListRecipe Recipe { get; }

        bool IsReadOnlyComposition { get; set; }

        bool IsQuantityCheckedInTemplate { get; set; }

        double? VisualAmountPercentage { get; set; }

        double? VisualAmountAbsolute { get; set; }

        /// <summary>
        /// QuantityUnitId is nullable and settable, while QuantityUnit and IsReadOnlyQuantity have
        /// no setter, so implementers supply them from their own state.
        /// </summary>
        int? QuantityUnitId { get; set; }

        ListUnit QuantityUnit { get; }

        double? VisualQuantity { get; set; }

        bool IsReadOnlyQuantity { get; }
    }
}
