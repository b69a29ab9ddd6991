/*
 * Lists four policies for saving constraints: always, never, and two on-request variants that
 * differ only in their default. Two predicates classify a policy: one says whether the user has to
 * be asked, the other whether nothing is saved. Always falls under neither predicate.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixConstraintSaving : NorrorelEnum, IHasTranslateToken
    {
        #region instances

        [DefaultTranslation("Always")]
        public static BestmixConstraintSaving Always;

        [DefaultTranslation("On request (default = yes)")]
        public static BestmixConstraintSaving OnRequestDefaultYes;

        [DefaultTranslation("On request (default = no)")]
        public static BestmixConstraintSaving OnRequestDefaultNo;

        [DefaultTranslation("Never")]
        public static BestmixConstraintSaving Never;

        #endregion

        #region properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions
        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixConstraintSaving GetByName(string name)
        {
            return GetByName<BestmixConstraintSaving>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixConstraintSaving> GetAll()
        {
            return GetAll<BestmixConstraintSaving>();
        } // GetAll

        /// <summary>
        /// True only for the two on-request values; Always, Never and null give false, so a false
        /// result still leaves open whether to save, which SaveNoneConstraints settles.
        /// </summary>
        public static bool SavingNeedsDialog(BestmixConstraintSaving bestmixConstraintSaving)
        {
            return (
                   bestmixConstraintSaving == OnRequestDefaultYes
                || bestmixConstraintSaving == OnRequestDefaultNo
            );
        } // SavingNeedsDialog

        /// <summary>
        /// True only for Never; for example, Always or either on-request value gives false. Because
        /// Never is not on-request, it also needs no dialog.
        /// </summary>
        public static bool SaveNoneConstraints(BestmixConstraintSaving bestmixConstraintSaving)
        {
            return bestmixConstraintSaving == BestmixConstraintSaving.Never;
        } // SaveNoneConstraints

        #endregion
    } // BestmixConstraintSaving
}
