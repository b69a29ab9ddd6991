/*
 * Holds eight sort orders for composition reports and hands out three fixed subsets of them, one
 * per report kind, instead of a GetAll method. Each subset method builds a new array on every call
 * from the current static field values, in the order written. Callers may therefore reorder or
 * change the array they receive without affecting anyone else.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Enum that represents sorting method for composition reports.
    /// </summary>
    public class BestmixCompositionReportSortingMethod : NorrorelEnum, IHasTranslateToken
    {

        [DefaultTranslation("No sort")]
        public static BestmixCompositionReportSortingMethod NoSort;

        [DefaultTranslation("Code")]
        public static BestmixCompositionReportSortingMethod Code;

        [DefaultTranslation("Description")]
        public static BestmixCompositionReportSortingMethod Description;

        [DefaultTranslation("Extended description")]
        public static BestmixCompositionReportSortingMethod ExtendedDescription;

        [DefaultTranslation("Material description")]
        public static BestmixCompositionReportSortingMethod MaterialDescription;

        [DefaultTranslation("Material extended description")]
        public static BestmixCompositionReportSortingMethod MaterialExtendedDescription;

        [DefaultTranslation("Amount")]
        public static BestmixCompositionReportSortingMethod Amount;

        [DefaultTranslation("Sequence")]
        public static BestmixCompositionReportSortingMethod Sequence;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixCompositionReportSortingMethod GetByName(string name)
        {
            return GetByName<BestmixCompositionReportSortingMethod>(name);
        }

        /// <summary>
        /// Returns six entries: every value except MaterialDescription and
        /// MaterialExtendedDescription. Sequence appears only in this subset.
        /// </summary>
        public static BestmixCompositionReportSortingMethod[] GetCompositionSortingMethods()
        {
            return new[]
            {
                NoSort, Code, Description, 
                ExtendedDescription, Amount, Sequence
            };
        }

        /// <summary>
        /// Returns five entries: the composition subset without Sequence, so production order
        /// material reports offer no sequence ordering.
        /// </summary>
        public static BestmixCompositionReportSortingMethod[] GetProductionOrderMaterialCompositionSortingMethods()
        {
            return new[]
            {
                NoSort, Code, Description, 
                ExtendedDescription, Amount
            };
        }

        /// <summary>
        /// Returns seven entries: the material subset plus MaterialDescription and
        /// MaterialExtendedDescription, placed before Amount. Sequence is still excluded.
        /// </summary>
        public static BestmixCompositionReportSortingMethod[] GetProductionOrderLotCompositionSortingMethods()
        {
            return new[]
            {
                NoSort, Code, Description,
                ExtendedDescription, MaterialDescription, MaterialExtendedDescription, Amount
            };
        }
    }
}
