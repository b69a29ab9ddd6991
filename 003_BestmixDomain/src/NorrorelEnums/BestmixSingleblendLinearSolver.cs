/*
 * Offers the two linear solvers a single-blend calculation can select, lpsolve and HiGHS, as
 * NorrorelEnum members with translatable captions and typed lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixSingleblendLinearSolver : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("lpsolve")]
        public static BestmixSingleblendLinearSolver LpSolve;

        [DefaultTranslation("HiGHS")]
        public static BestmixSingleblendLinearSolver HiGHS;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Unlike the sibling enum classes, these lookups are not hidden from editor completion,
        /// and the members carry no DisplaySequence.
        /// </summary>
        public static BestmixSingleblendLinearSolver GetByName(string name)
        {
            return GetByName<BestmixSingleblendLinearSolver>(name);
        }

        public static List<BestmixSingleblendLinearSolver> GetAll()
        {
            return GetAll<BestmixSingleblendLinearSolver>();
        }
    }
}
