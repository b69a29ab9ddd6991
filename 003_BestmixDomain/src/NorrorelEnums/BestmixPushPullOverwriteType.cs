/*
 * Defines the two overwrite modes for a push/pull action, all framework values or only these
 * framework values, as a domain sub-type with static members. Neither member has a DisplaySequence
 * attribute, unlike the framework type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixPushPullOverwriteType : NorrorelDomainSubType
    {
        #region Variables

        [DefaultTranslation("All framework values")]
        public static BestmixPushPullOverwriteType AllFrameworkValues;

        [DefaultTranslation("These framework values")]
        public static BestmixPushPullOverwriteType TheseFrameworkValues;

        #endregion

        #region NorrorelEnum Members

        /// <summary>
        /// Declared with new so that a lookup through this class hides the base method and returns
        /// a typed member.
        /// </summary>
        public new static BestmixPushPullOverwriteType GetByName(string name)
        {
            return (BestmixPushPullOverwriteType)GetByName<BestmixPushPullOverwriteType>(name);
        }

        public static System.Collections.Generic.List<BestmixPushPullOverwriteType> GetAll()
        {
            return GetAll<BestmixPushPullOverwriteType>();
        }

        #endregion
    }
}
