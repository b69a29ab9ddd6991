/*
 * Lists the nutrient constraint kinds of a feeding sheet as a NorrorelEnum that has both a
 * translate token and a display order: four target priorities, then a minimum/maximum bound. Each
 * member's DisplaySequence attribute ranks it from 1 to 5, and the class also has a
 * DisplaySequence property for IHasDisplaySequence. The ScriptTypeName attribute pairs the class
 * with the name FeedingSheetNutrientConstraint and the scripting enum of that name. The two static
 * wrappers return typed results from the base generic lookups.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Scripting.Common.Enums;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    [ScriptTypeName("FeedingSheetNutrientConstraint", typeof(FeedingSheetNutrientConstraint))]
    public class BestmixFeedingSheetNutrientConstraint : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        /// <summary>
        /// The priority number in each target name matches its DisplaySequence value; keep the two
        /// in step when adding or reordering members.
        /// </summary>
        [DefaultTranslation(@"Target priority 1")]
        [DisplaySequence(1)]
        public static BestmixFeedingSheetNutrientConstraint TargetPriority1;

        [DefaultTranslation(@"Target priority 2")]
        [DisplaySequence(2)]
        public static BestmixFeedingSheetNutrientConstraint TargetPriority2;

        [DefaultTranslation(@"Target priority 3")]
        [DisplaySequence(3)]
        public static BestmixFeedingSheetNutrientConstraint TargetPriority3;

        [DefaultTranslation(@"Target priority 4")]
        [DisplaySequence(4)]
        public static BestmixFeedingSheetNutrientConstraint TargetPriority4;

        [DefaultTranslation(@"Minimum/Maximum")]
        [DisplaySequence(5)]
        public static BestmixFeedingSheetNutrientConstraint MinimumMaximum;

        public NorrorelTranslateToken TranslateToken { get; set; }
        /// <summary>
        /// Nullable double, so a member may carry no sequence at all; the attribute values here are
        /// whole numbers from 1 to 5.
        /// </summary>
        public double? DisplaySequence { get; set; }

        #region Public methods
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixFeedingSheetNutrientConstraint GetByName(string name)
        {
            return GetByName<BestmixFeedingSheetNutrientConstraint>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixFeedingSheetNutrientConstraint> GetAll()
        {
            return GetAll<BestmixFeedingSheetNutrientConstraint>();
        }
        #endregion
    }
}
