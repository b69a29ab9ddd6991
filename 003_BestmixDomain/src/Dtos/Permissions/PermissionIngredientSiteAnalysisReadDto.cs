/*
 * Read model that pairs a site id with an entity permission for ingredient site analysis.
 */
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Permissions
{
    public class PermissionIngredientSiteAnalysisReadDto
    {
        public int SiteId { get; set; }

        public Norrorel.Framework.Enums.EntityPermission EntityPermission { get; set; }
    }
}
