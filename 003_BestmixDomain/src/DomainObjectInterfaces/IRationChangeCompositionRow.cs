/*
 * Composition-change row tied to a get-only ListRation, with a settable alternate result name and
 * settable TakeOverAmount and IsReadOnly flags.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// The two generic bases fix the translated constraint types to the material and consolidated
    /// material enums, the same pairing used by recipe rows.
    /// </summary>
    public interface IRationChangeCompositionRow :
        IFormulaChangeCompositionRow,
        IHasConstraintTypes,
        IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>,
        IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>,
        IHasImage,
        IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
    {
        ListRation Ration { get; }

        string AlternateChangeCompositionResultName { get; set; }

        bool TakeOverAmount { get; set; }

        bool IsReadOnly { get; set; }
    }
}
