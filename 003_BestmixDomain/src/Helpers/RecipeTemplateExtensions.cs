/*
 * Narrows a recipe template's statuses to those a user may select, first by each entry's own read
 * flag and then by a data permission check on the status id.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using System.Linq;
using System.Collections.Generic;

namespace Bestmix.Domain.Helpers
{
    public static class RecipeTemplateExtensions
    {
        public static List<ListStatus> DetermineAllowedStatuses(this RecipeTemplate recipeTemplate,  PermissionSet permissions, bool isCustomerSpecific, EntityPermission minimumRequiredPermission)
        {
            var permittedSelectionValues = recipeTemplate.Statuses.Where(x => x.HasReadPermission);
            // Exactly one version name is checked: the customer version when the recipe is
            // customer specific, otherwise the general one.
            HashSet<string> specificVersionsToCheck = isCustomerSpecific ? new HashSet<string> { NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.Customer.Name } : new HashSet<string> { NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.General.Name };

            // The check is keyed on the property name StatusId with the id as text, and sorting by
            // Sequence happens before projecting to each Status.
            return permittedSelectionValues
            .Where(statusSelectionValue => permissions.HasDataPermissionForGivenDomainTypeAndSecurityProperty(DomainTypes.BestmixDomainType.Recipe, nameof(statusSelectionValue.StatusId), statusSelectionValue.StatusId.ToString(), minimumRequiredPermission, false, specificVersionsToCheck)).OrderBy(statusSelectionValue => statusSelectionValue.Status.Sequence)
            .Select(statusSelectionValue => statusSelectionValue.Status)
            .ToList();
        }
    }
}
