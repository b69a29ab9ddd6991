/*
 * Lists which workflow steps are meant, next, previous or both, with default captions and typed
 * lookups by name and for the whole set. NextAndPrevious is its own member, not a combination of
 * the other two.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixWorkflowStep : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Next step")]
        public static BestmixWorkflowStep Next;

        [DefaultTranslation("Previous step")]
        public static BestmixWorkflowStep Previous;

        /// <summary>
        /// A separate value rather than a flag mix, so code that tests for Next alone does not
        /// match this member.
        /// </summary>
        [DefaultTranslation("Next and previous step")]
        public static BestmixWorkflowStep NextAndPrevious;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Declared new so both lookups below return this type instead of the base enum.
        /// </summary>
        public static new BestmixWorkflowStep GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixWorkflowStep>(name);
        }

        public new static List<BestmixWorkflowStep> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixWorkflowStep>();
        }
    }
}
