/*
 * Lists how a query picks its entities: all of them, an explicit id list, or a sub query, each
 * with default display text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums
{
    public class EntitiesSelectedQueryType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static EntitiesSelectedQueryType All;

        [DefaultTranslation("Formula ids")]
        public static EntitiesSelectedQueryType EntityIds;

        [DefaultTranslation("Sub query")]
        public static EntitiesSelectedQueryType SubQuery;


        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Typed shortcut for the generic NorrorelEnum.GetByName lookup. What an unknown or null
        /// name returns is decided by that base method.
        /// </summary>
        public static EntitiesSelectedQueryType GetByName(string name)
        {
            return NorrorelEnum.GetByName<EntitiesSelectedQueryType>(name);
        }
    }
}
