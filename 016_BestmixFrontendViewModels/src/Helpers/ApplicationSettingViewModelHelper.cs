/*
 * Decides whether a domain type, and whether a folder for a domain type, should be offered, based
 * on application settings and the user's feature permissions. Both predicates match the type by
 * Name against BestmixDomainType entries and return false as soon as the switch for a listed type
 * is off. Any type that no check rejects is available.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class ApplicationSettingViewModelHelper
{
    public static bool ShouldDomainTypeBeAvailable(ApplicationSettings appSettings, PermissionSet permissions, NorrorelDomainType domainType)
    {
        // A null type counts as available.
        if (domainType is null) return true;

        if (domainType.Name == BestmixDomainType.Dimension.Name && !appSettings.UseDimensions)
            return false;
        if (domainType.Name == BestmixDomainType.Article.Name && !appSettings.UseArticles)
            return false;
        if (domainType.Name == BestmixDomainType.ApprovalRole.Name && !appSettings.UseApprovalRoles)
            return false;
        if (domainType.Name == BestmixDomainType.CompendiumRule.Name && !appSettings.UseCompendiumRules)
            return false;
        if (domainType.Name == BestmixDomainType.Tag.Name && !appSettings.UseTags)
            return false;
        // Status stays available if either UseStatuses or UseRecipeStatuses is on.
        if (domainType.Name == BestmixDomainType.Status.Name && !appSettings.UseStatuses && !appSettings.UseRecipeStatuses)
            return false;
        if (domainType.Name == BestmixDomainType.PackagingMaterial.Name && !appSettings.EnablePackaging)
            return false;
        if (domainType.Name == BestmixDomainType.PackagingMaterialTemplate.Name && !appSettings.EnablePackaging)
            return false;
        if (domainType.Name == BestmixDomainType.PackagingGroup.Name && !appSettings.EnablePackaging)
            return false;
        if (domainType.Name == BestmixDomainType.PackagingProperty.Name && !appSettings.EnablePackaging)
            return false;
        // Measure is hidden only when packaging is disabled and the user also lacks the Food
        // feature; either one on its own keeps it available.
        if (domainType.Name == BestmixDomainType.Measure.Name && !appSettings.EnablePackaging && !permissions.HasFeature(BestmixFeature.Food))
            return false;
        if (domainType.Name == BestmixDomainType.MaterialPriceList.Name && !appSettings.EnablePackaging)
            return false;

        return true;
    }


    /// <summary>
    /// Unlike ShouldDomainTypeBeAvailable, this has no null check and rejects any type whose domain
    /// object type is not IHasFolder. It also rejects Product in every case and does not test
    /// Dimension, CompendiumRule or Tag.
    /// </summary>
    public static bool ShouldFolderTypeBeAvailable(ApplicationSettings appSettings, PermissionSet permissions, NorrorelDomainType domainType)
    {
        if (!domainType.DomainObjectType.Is<IHasFolder>()) return false;

        if (domainType.Name == BestmixDomainType.Article.Name && !appSettings.UseArticles)
            return false;
        if (domainType.Name == BestmixDomainType.Product.Name)
            return false;
        if (domainType.Name == BestmixDomainType.ApprovalRole.Name && !appSettings.UseApprovalRoles)
            return false;
        // Here Status depends on UseStatuses alone, so UseRecipeStatuses does not keep the folder
        // available.
        if (domainType.Name == BestmixDomainType.Status.Name && !appSettings.UseStatuses)
            return false;
        if (domainType.Name == BestmixDomainType.PackagingMaterial.Name && !appSettings.EnablePackaging)
            return false;
        if (domainType.Name == BestmixDomainType.PackagingMaterialTemplate.Name && !appSettings.EnablePackaging)
            return false;
        if (domainType.Name == BestmixDomainType.PackagingGroup.Name && !appSettings.EnablePackaging)
            return false;
        if (domainType.Name == BestmixDomainType.PackagingProperty.Name && !appSettings.EnablePackaging)
            return false;
        if (domainType.Name == BestmixDomainType.Measure.Name && !appSettings.EnablePackaging && !permissions.HasFeature(BestmixFeature.Food))
            return false;
        if (domainType.Name == BestmixDomainType.MaterialPriceList.Name && !appSettings.EnablePackaging)
            return false;

        return true;
    }
}
