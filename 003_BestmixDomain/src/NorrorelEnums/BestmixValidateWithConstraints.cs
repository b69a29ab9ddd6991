/*
 * Names the two sets of constraints a validation can be checked against, recipe or framework, each
 * with a default caption and a display position, and offers typed lookups. The class is sealed, so
 * no other members can be added by deriving from it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public sealed class BestmixValidateWithConstraints : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Recipe constraints")]
        [DisplaySequence(1)]
        public static BestmixValidateWithConstraints RecipeConstraints;

        [DefaultTranslation("Framework constraints")]
        [DisplaySequence(2)]
        public static BestmixValidateWithConstraints FrameworkConstraints;

        /// <summary>
        /// Required by IHasTranslateToken; this code never assigns it, and it holds the token used
        /// to show the member's caption.
        /// </summary>
        public NorrorelTranslateToken TranslateToken
        {
            get; set;
        }

        /// <summary>
        /// Declared new so the lookup result is typed to this class rather than the base enum.
        /// </summary>
        public static new BestmixValidateWithConstraints GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixValidateWithConstraints>(name);
        }

        public static new List<BestmixValidateWithConstraints> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixValidateWithConstraints>();
        }
    }
}
