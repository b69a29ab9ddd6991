/*
 * Models a four-valued claim status and offers subsets for declarations, ordered display and query
 * definitions. It has no GetByName or GetAll wrapper of its own, so it relies on the base generics
 * directly.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Linq;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixClaimStatus : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Yes")]
        public static BestmixClaimStatus Yes;
        [DefaultTranslation("Not applicable")]
        public static BestmixClaimStatus NotApplicable;
        [DefaultTranslation("No")]
        public static BestmixClaimStatus No;
        [DefaultTranslation("Unknown")]
        public static BestmixClaimStatus Unknown;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public BestmixClaimStatus()
        {
        }

        /// <summary>
        /// Filters the base GetAll with == against the Yes and No fields. The result's order
        /// follows the base list, not the order written in the lambda.
        /// </summary>
        public static System.Collections.Generic.List<BestmixClaimStatus> GetDeclarationStatusValues()
        {
            return GetAll<BestmixClaimStatus>().Where(x => x == Yes || x == No).ToList();
        }

        /// <summary>
        /// NotApplicable goes last here, although it is declared second.
        /// </summary>
        public static System.Collections.Generic.List<BestmixClaimStatus> GetAllInOrder()
        {
            return [Yes, No, Unknown, NotApplicable];
        }

        /// <summary>
        /// GetAllInOrder without NotApplicable.
        /// </summary>
        public static System.Collections.Generic.List<BestmixClaimStatus> GetAllForQueryDefinition()
        {
            return [Yes, No, Unknown];
        }
    }
}
