/*
 * Treats a permission set as product specification when it has either the Petfood or the Food
 * feature, passing false as the second HasFeature argument.
 */
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Helpers
{
    public static class SecurityExtensions
    {
        public static bool IsProductSpecification(this PermissionSet permissions)
        {
            return permissions.HasFeature(BestmixFeature.Petfood, false) ||
                      permissions.HasFeature(BestmixFeature.Food, false);

        }
    }
}
