/*
 * Declares two composition display choices, InPercent and OnBatchWeight, as typed NorrorelEnum
 * values with DefaultTranslation texts and a settable TranslateToken. GetByName and GetAll forward
 * to the generic base methods with this class as the type argument, so results come back already
 * typed.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixCompositionDisplayType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("In %")]
        public static BestmixCompositionDisplayType InPercent;

        [DefaultTranslation("On batch weight")]
        public static BestmixCompositionDisplayType OnBatchWeight;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixCompositionDisplayType GetByName(string name)
        {
            return GetByName<BestmixCompositionDisplayType>(name);
        }

        public static List<BestmixCompositionDisplayType> GetAll()
        {
            return GetAll<BestmixCompositionDisplayType>();
        }
    }
}
