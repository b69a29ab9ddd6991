/*
 * Read model of one user's permission record with its modification time, holding site permissions
 * and ingredient site analysis permissions as two separate lists.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Permissions
{
    public class PermissionReadDto
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public DateTime ModifiedOn { get; set; }

        public List<PermissionSiteReadDto> SitePermissions { get; set; }

        public List<PermissionIngredientSiteAnalysisReadDto> IngredientSiteAnalysisPermissions { get; set; }
    }
}
