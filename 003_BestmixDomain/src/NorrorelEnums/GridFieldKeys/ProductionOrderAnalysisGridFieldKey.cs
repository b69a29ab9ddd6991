/*
 * Declares the column keys of a production order analysis grid as static fields of a
 * BestmixGridFieldKey subclass, each tagged with an English default caption through
 * DefaultTranslation. Code can reach a column through its field, by field name through GetByName,
 * or as the full set through GetAll. Both methods hand the work to NorrorelEnum with this class as
 * the type argument. The caption and the field name are separate values, so renaming a field
 * changes what GetByName accepts while the caption shown stays the same.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
    /// <summary>
    /// The class is not sealed and declares no instance members. Its static fields have no
    /// initializers, and nothing in this class assigns them.
    /// </summary>
    public class ProductionOrderAnalysisGridFieldKey : BestmixGridFieldKey
    {
        [DefaultTranslation("Code")]
        public static ProductionOrderAnalysisGridFieldKey Code;
        [DefaultTranslation("Description")]
        public static ProductionOrderAnalysisGridFieldKey Descr;
        [DefaultTranslation("Extended description")]
        public static ProductionOrderAnalysisGridFieldKey ExtDescr;
        [DefaultTranslation("Unit")]
        public static ProductionOrderAnalysisGridFieldKey Unit;
        [DefaultTranslation("Type")]
        public static ProductionOrderAnalysisGridFieldKey Type;
        [DefaultTranslation("Use")]
        public static ProductionOrderAnalysisGridFieldKey Use;
        [DefaultTranslation("PO value")]
        public static ProductionOrderAnalysisGridFieldKey POValue;
        /// <summary>
        /// This caption differs from the caption of POValue only by the trailing asterisk, so a
        /// caption alone should not be used to tell these two keys apart.
        /// </summary>
        [DefaultTranslation("PO value*")]
        public static ProductionOrderAnalysisGridFieldKey POValueStar;
        [DefaultTranslation("Product value")]
        public static ProductionOrderAnalysisGridFieldKey ProductValue;
        [DefaultTranslation("Previous PO value")]
        public static ProductionOrderAnalysisGridFieldKey PreviousPOValue;
        [DefaultTranslation("Minimum")]
        public static ProductionOrderAnalysisGridFieldKey Minimum;
        [DefaultTranslation("Maximum")]
        public static ProductionOrderAnalysisGridFieldKey Maximum;
        [DefaultTranslation("Lower limit")]
        public static ProductionOrderAnalysisGridFieldKey LowerLimit;
        [DefaultTranslation("Upper limit")]
        public static ProductionOrderAnalysisGridFieldKey UpperLimit;
        [DefaultTranslation("Target")]
        public static ProductionOrderAnalysisGridFieldKey Target;
        [DefaultTranslation("Difference abs")]
        public static ProductionOrderAnalysisGridFieldKey DifferenceAbs;
        [DefaultTranslation("Difference %")]
        public static ProductionOrderAnalysisGridFieldKey DifferencePercentage;

        /// <summary>
        /// Looks a key up by its field name, for example "Target", through NorrorelEnum; what comes
        /// back for an unknown name depends on NorrorelEnum.GetByName.
        /// </summary>
        public static ProductionOrderAnalysisGridFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<ProductionOrderAnalysisGridFieldKey>(name);
        }

        /// <summary>
        /// Lists every key of this grid through NorrorelEnum, so a new static field here also
        /// becomes a listed column.
        /// </summary>
        public static List<ProductionOrderAnalysisGridFieldKey> GetAll()
        {
            return NorrorelEnum.GetAll<ProductionOrderAnalysisGridFieldKey>();
        }
    }
}
