/*
 * Lists the two failures that regrouping can report when it links a customer animal to livestock
 * stages: no stage found or more than one found. Offers typed lookups by name and for the whole
 * set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class CustomerAnimalLivestockStageConnectionStatus : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The captions are full sentences, so each member's caption can be shown as a message on
        /// its own.
        /// </summary>
        [DefaultTranslation("Regrouping found no livestock stage.")]
        public static CustomerAnimalLivestockStageConnectionStatus NoStages;

        [DefaultTranslation("Regrouping found more than one livestock stage.")]
        public static CustomerAnimalLivestockStageConnectionStatus MultipleStages;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Declared new, as is GetAll below, so results are typed to this class without a cast.
        /// </summary>
        public static new CustomerAnimalLivestockStageConnectionStatus GetByName(string name)
        {
            return NorrorelEnum.GetByName<CustomerAnimalLivestockStageConnectionStatus>(name);
        }

        public static new List<CustomerAnimalLivestockStageConnectionStatus> GetAll()
        {
            return NorrorelEnum.GetAll<CustomerAnimalLivestockStageConnectionStatus>();
        }
    }
}
