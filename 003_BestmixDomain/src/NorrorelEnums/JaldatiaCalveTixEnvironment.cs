/*
 * Defines Production and Test as static fields of a NorrorelEnum-derived class, each with a
 * default display text, plus a translate token property. Its static GetByName and GetAll hide the
 * base members with new and forward to the generic NorrorelEnum lookups, so callers get
 * BestmixCalveTixEnvironment values directly.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public sealed class BestmixCalveTixEnvironment: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Production")]
        public static BestmixCalveTixEnvironment Production;

        [DefaultTranslation("Test")]
        public static BestmixCalveTixEnvironment Test;

        public NorrorelTranslateToken TranslateToken { get; set; }
        
        public new static BestmixCalveTixEnvironment GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixCalveTixEnvironment>(name);
        }

        public new static List<BestmixCalveTixEnvironment> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixCalveTixEnvironment>();
        }
    }
}
