using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Target environment for the sustainability service. It is sealed and has two options.
    /// </summary>
    public sealed class JaldatiaCalveTixEnvironment: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Production")]
        public static JaldatiaCalveTixEnvironment Production;

        [DefaultTranslation("Test")]
        public static JaldatiaCalveTixEnvironment Test;

        public NorrorelTranslateToken TranslateToken { get; set; }
        
        /// <summary>
        /// Typed wrapper over the base lookup by name.
        /// </summary>
        public new static JaldatiaCalveTixEnvironment GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaCalveTixEnvironment>(name);
        }

        /// <summary>
        /// Typed wrapper that returns both environments.
        /// </summary>
        public new static List<JaldatiaCalveTixEnvironment> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaCalveTixEnvironment>();
        }
    }
}
