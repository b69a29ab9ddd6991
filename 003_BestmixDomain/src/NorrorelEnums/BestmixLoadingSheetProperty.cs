/*
 * Lists the loading sheet properties as NorrorelEnum values, split by field-name prefix into a
 * number-of-animals group (amount fed, refusal, from, till, step) and a batch-weight group (from,
 * till, step). GetByName and GetAll wrap the base class's generic lookups for this type.
 */
using System.Collections.Generic;
using System.Data.Common;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixLoadingSheetProperty : NorrorelEnum, IHasTranslateToken
    {
        #region properties
        [DefaultTranslation("Number of animals")]
        public static BestmixLoadingSheetProperty NumberOfAnimalsProperty;

        [DefaultTranslation("Amount fed")]
        public static BestmixLoadingSheetProperty NumberOfAnimalsAmountFedProperty;

        [DefaultTranslation("Refusal")]
        public static BestmixLoadingSheetProperty NumberOfAnimalsRefusalProperty;

        /// <summary>
        /// The default texts "From", "Till" and "Step" occur in both groups, so these values can
        /// only be told apart by the field itself, not by their default text.
        /// </summary>
        [DefaultTranslation("From")]
        public static BestmixLoadingSheetProperty NumberOfAnimalsFromProperty;

        [DefaultTranslation("Till")]
        public static BestmixLoadingSheetProperty NumberOfAnimalsTillProperty;

        [DefaultTranslation("Step")]
        public static BestmixLoadingSheetProperty NumberOfAnimalsStepProperty;

        [DefaultTranslation("Batch weight")]
        public static BestmixLoadingSheetProperty BatchWeightProperty;

        [DefaultTranslation("From")]
        public static BestmixLoadingSheetProperty BatchWeightFromProperty;

        [DefaultTranslation("Till")]
        public static BestmixLoadingSheetProperty BatchWeightTillProperty;

        [DefaultTranslation("Step")]
        public static BestmixLoadingSheetProperty BatchWeightStepProperty;
        #endregion properties
        /// <summary>
        /// Settable token that IHasTranslateToken requires; no code in this class assigns it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixLoadingSheetProperty GetByName(string name) => GetByName<BestmixLoadingSheetProperty>(name);

        public static List<BestmixLoadingSheetProperty> GetAll() => GetAll<BestmixLoadingSheetProperty>();
    }
}
