/*
 * Lists the columns of a side-by-side composition view as NorrorelEnum members with default
 * captions, from use and weights through limits, type, price and status. Seventeen members carry
 * display positions 1 to 17. The two concentrate columns carry none, and they are the only ones
 * GetNonConcentrate leaves out. Views are meant to work on clones made by
 * ToNonStaticCloneForTranslation rather than on the static instances, and the static lookups
 * forward to the generic NorrorelEnum methods.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixSideBySideCompositionColumn : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Use")]
        [DisplaySequence(1)]
        public static BestmixSideBySideCompositionColumn Use;
        [DefaultTranslation("Floater")]
        [DisplaySequence(2)]
        public static BestmixSideBySideCompositionColumn Floater;
        [DefaultTranslation("Weight")]
        [DisplaySequence(3)]
        public static BestmixSideBySideCompositionColumn Absolute;

        [DefaultTranslation("DM")]
        [DisplaySequence(4)]
        public static BestmixSideBySideCompositionColumn OnDryMatter;

        [DefaultTranslation("On ref")]
        [DisplaySequence(5)]
        public static BestmixSideBySideCompositionColumn OnRef;

        [DefaultTranslation("%")]
        [DisplaySequence(6)]
        public static BestmixSideBySideCompositionColumn Amount;
        [DefaultTranslation("% DM")]
        [DisplaySequence(7)]
        public static BestmixSideBySideCompositionColumn AmountDryMatter;
        [DefaultTranslation("% ref")]
        [DisplaySequence(8)]
        public static BestmixSideBySideCompositionColumn AmountRef;

        /// <summary>
        /// Declared without a DisplaySequence, unlike its neighbours; this and AmountConcentrate
        /// are the two members GetNonConcentrate filters out.
        /// </summary>
        [DefaultTranslation("IW in concentrate")]
        public static BestmixSideBySideCompositionColumn AbsoluteConcentrate;
        [DefaultTranslation("% concentrate")]
        public static BestmixSideBySideCompositionColumn AmountConcentrate;

        [DefaultTranslation("Rounded batch")]
        [DisplaySequence(9)]
        public static BestmixSideBySideCompositionColumn RoundedWeight;

        [DefaultTranslation("Minimum")]
        [DisplaySequence(10)]
        public static BestmixSideBySideCompositionColumn Minimum;
        [DefaultTranslation("Maximum")]
        [DisplaySequence(11)]
        public static BestmixSideBySideCompositionColumn Maximum;

        [DefaultTranslation("Lower limit")]
        [DisplaySequence(12)]
        public static BestmixSideBySideCompositionColumn LowerLimit;
        [DefaultTranslation("Upper limit")]
        [DisplaySequence(13)]
        public static BestmixSideBySideCompositionColumn UpperLimit;
        [DefaultTranslation("Type")]
        [DisplaySequence(14)]
        public static BestmixSideBySideCompositionColumn Type;
        [DefaultTranslation("On type")]
        [DisplaySequence(15)]
        public static BestmixSideBySideCompositionColumn OnType;
        [DefaultTranslation("Price")]
        [DisplaySequence(16)]
        public static BestmixSideBySideCompositionColumn Price;
        [DefaultTranslation("Status")]
        [DisplaySequence(17)]
        public static BestmixSideBySideCompositionColumn Status;

        /// <summary>
        /// Assigned on clones in ToNonStaticCloneForTranslation; nothing else in this class sets
        /// it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        // <summary>
        // do not use the enum instances directly in the code views. For translation to work, the enums need to be cloned.
        // </summary>
        public BestmixSideBySideCompositionColumn ToNonStaticCloneForTranslation()
        {
            // Creates a separate instance that carries the static member's Name, set through
            // InternalSetName, and its TranslateToken value. The clone's TranslateToken property
            // can then be reassigned without replacing the static member's property.
            BestmixSideBySideCompositionColumn clone = new BestmixSideBySideCompositionColumn();
            clone.InternalSetName(Name);
            clone.TranslateToken = TranslateToken;
            return clone;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixSideBySideCompositionColumn GetByName(string name)
        {
            return GetByName<BestmixSideBySideCompositionColumn>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixSideBySideCompositionColumn> GetAll()
        {
            return GetAll<BestmixSideBySideCompositionColumn>();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixSideBySideCompositionColumn> GetNonConcentrate()
        {
            // Starts from the full member list and keeps every member except the two concentrate
            // columns. The non-short-circuit & evaluates both comparisons but gives the same
            // result as && here. Example: if GetAll yields all nineteen members, seventeen remain.
            return 
                GetAll<BestmixSideBySideCompositionColumn>()
                    .Where(
                        x =>
                            x != AbsoluteConcentrate & x != AmountConcentrate).ToList();
        }

    }
}
