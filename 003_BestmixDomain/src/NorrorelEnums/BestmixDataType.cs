using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Hides the base AuditField and EntityType fields so that this type's translations are used.
    /// </summary>
    public class BestmixDataType : NorrorelDataType
    {
        /// <summary>
        /// Database field type for audit fields (created by, updated date...). This means changes to this item,
        /// will not influence items related dates.
        /// </summary>
        [DefaultTranslation("Audit field")]
        public new static NorrorelDataType AuditField;

        [DefaultTranslation("Entity type")]
        public new static NorrorelDataType EntityType;
    }
}
