/*
 * Read model pairing a site id with the entity permission held on that site.
 */
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Permissions
{
    public class PermissionSiteReadDto
    {
        public int SiteId { get; set; }

        public Norrorel.Framework.Enums.EntityPermission EntityPermission { get; set; }
    }
}
