/*
 * Lists the selectable parts of a copy, ordered by DisplaySequence from 1 to 8: all items,
 * parameters, composition with its constraints and values, then analysis with its nutrient
 * constraints and values. The class implements IHasDisplaySequence as well as IHasTranslateToken.
 * EditorBrowsable hides its lookups from IntelliSense.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixCopyDimensionSelectionItem : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        #region instances

        [DefaultTranslation("All items")]
        [DisplaySequence(1)]
        public static BestmixCopyDimensionSelectionItem AllItems;

        [DefaultTranslation("Parameters")]
        [DisplaySequence(2)]
        public static BestmixCopyDimensionSelectionItem Parameters;

        [DefaultTranslation("Composition")]
        [DisplaySequence(3)]
        public static BestmixCopyDimensionSelectionItem Composition;

        /// <summary>
        /// The sequence numbers place each sub item right after its parent, for example Composition
        /// at 3, CompositionConstraints at 4 and CompositionValues at 5, so inserting an item means
        /// renumbering the items that follow.
        /// </summary>
        [DefaultTranslation("Constraints")]
        [DisplaySequence(4)]
        public static BestmixCopyDimensionSelectionItem CompositionConstraints;

        [DefaultTranslation("Values")]
        [DisplaySequence(5)]
        public static BestmixCopyDimensionSelectionItem CompositionValues;

        [DefaultTranslation("Analysis")]
        [DisplaySequence(6)]
        public static BestmixCopyDimensionSelectionItem Analysis;

        [DefaultTranslation("Nutrient constraints")]
        [DisplaySequence(7)]
        public static BestmixCopyDimensionSelectionItem AnalysisConstraints;

        /// <summary>
        /// Shares the default text "Values" with CompositionValues, so the two are told apart by
        /// field name or position, not by this text.
        /// </summary>
        [DefaultTranslation("Values")]
        [DisplaySequence(8)]
        public static BestmixCopyDimensionSelectionItem AnalysisValues;

        #endregion

        #region properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Nullable double from IHasDisplaySequence, so an instance can carry no sequence at all;
        /// the attribute values above are whole numbers.
        /// </summary>
        public double? DisplaySequence { get; set; }

        #endregion

        #region functions
        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new BestmixCopyDimensionSelectionItem GetByName(string name)
        {
            // EditorBrowsable Never hides this method from IntelliSense but leaves it public and
            // callable.
            return GetByName<BestmixCopyDimensionSelectionItem>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new List<BestmixCopyDimensionSelectionItem> GetAll()
        {
            return GetAll<BestmixCopyDimensionSelectionItem>();
        } // GetAll

        #endregion
    } // BestmixCopyDimensionSelectionItem
}
