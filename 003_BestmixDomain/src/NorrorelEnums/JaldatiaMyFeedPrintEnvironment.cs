/*
 * Provides a Production and Test pair as a NorrorelEnum-derived class with default display texts
 * and a translate token. The typed GetByName and GetAll hide the base members with new and
 * delegate to the generic lookups. Unlike BestmixCalveTixEnvironment, this class is not sealed.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMyFeedPrintEnvironment: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Production")]
        public static BestmixMyFeedPrintEnvironment Production;

        [DefaultTranslation("Test")]
        public static BestmixMyFeedPrintEnvironment Test;

        public NorrorelTranslateToken TranslateToken { get; set; }
        
        public new static BestmixMyFeedPrintEnvironment GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixMyFeedPrintEnvironment>(name);
        }

        public new static List<BestmixMyFeedPrintEnvironment> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixMyFeedPrintEnvironment>();
        }
    }
}
