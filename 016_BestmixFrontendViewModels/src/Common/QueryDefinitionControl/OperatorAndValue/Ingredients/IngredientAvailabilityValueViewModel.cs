/*
 * Filters a list of production site ids down to those the user may read, and builds the label that
 * summarises the selection for an ingredient-availability query value. Each factory method runs
 * the constructor first, and the constructor filters the caller's list in place. The display text
 * is therefore worked out from the already-filtered list. It is either the "all selected" label, a
 * prompt when nothing is left, the single site's display value, or a count of the selected sites.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

/// <summary>
/// Sums up the production sites picked for an ingredient-availability filter, keeping only the
/// sites the user may read.
/// </summary>
public class IngredientAvailabilityValueViewModel
{
    /// <summary>
    /// Holds the same list instance the caller passed in, after it has been narrowed by
    /// FilterAllowedSites.
    /// </summary>
    public List<int> SiteIds { get; set; }

    public string DisplayText { get; private set; }

    public bool AllSelected { get; private set; }

    public string SelectedOperatorName { get; private set; }

    private readonly PermissionSet _permissions;
    private readonly IListObjectCache _listObjectCache;

    public IngredientAvailabilityValueViewModel(PermissionSet permissions, IListObjectCache listObjectCache, List<int> siteIds)
    {
        _listObjectCache = listObjectCache;
        _permissions = permissions;
        // Filtering in the constructor means every instance only ever exposes sites the user may
        // read.
        SiteIds = FilterAllowedSites(siteIds);
    }

    public static IngredientAvailabilityValueViewModel CreateAllSelected(List<int> siteIds, IListObjectCache listObjectCache, string selectedOperatorName, PermissionSet permissions)
    {
        return new IngredientAvailabilityValueViewModel(permissions, listObjectCache, siteIds)
        {
            AllSelected = true,
            DisplayText = (string)BestmixToken.UILabel_AllSelected,
            SelectedOperatorName = selectedOperatorName
        };
    }

    public static IngredientAvailabilityValueViewModel CreateSomeSelected(List<int> siteIds, IListObjectCache listObjectCache, string selectedOperatorName, PermissionSet permissions)
    {
        var model = new IngredientAvailabilityValueViewModel(permissions, listObjectCache, siteIds)
        {
            AllSelected = false,
            SelectedOperatorName = selectedOperatorName
        };

        // siteIds is the list the constructor just filtered, so these checks see the allowed sites
        // only. For example, passing [3, 7, 9] where only 3 and 9 are readable leaves [3, 9], and
        // the text becomes the two-items-selected label.
        if (siteIds.IsNullOrEmpty())
        {
            model.DisplayText = NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(QueryProperty.Site.TranslateToken).TokenTranslatedValue;
        }
        else if (siteIds.Count == 1)
        {
            // Reached only when exactly one site remains, which the Single() call in the helper
            // relies on.
            model.DisplayText = GetDisplayTextForSingleSite(listObjectCache, siteIds);
        }
        else
        {
            model.DisplayText = NorrorelTranslateToken.UILabel_NumberOfItemsSelected.WithParams(siteIds?.Count ?? 0).TokenTranslatedValue;
        }

        return model;
    }

    /// <summary>
    /// Keeps the sites with read permission that also have read permission on the ingredient
    /// production SiteId property. The given list is cleared, refilled and returned, not copied.
    /// </summary>
    public List<int> FilterAllowedSites(List<int> siteIds)
    {
        // First stage keeps sites that are readable as entities and appear in the requested ids.
        var allowedSites = _listObjectCache
            .Get<ListSite>()
            .Where(s => s.HasReadPermission && siteIds.Contains(s.Id))
            .ToList();
        // Second stage applies property-level read permission on the SiteId of ingredient
        // production properties to the sites that remain.
        allowedSites = _permissions.FilterForGivenDomainTypeSecurityProperty(
            allowedSites,
            BestmixDomainType.IngredientProductionProperty,
            nameof(Bestmix.Domain.DomainObjects.IngredientProductionProperty.SiteId),
            EntityPermission.Read);

        // allowedSites was materialised by ToList before this point, so clearing is safe here. If
        // the clear ran before the query, Contains would match nothing and every site would be
        // dropped.
        siteIds.Clear();
        siteIds.AddRange(allowedSites.Select(x => x.Id));
        return siteIds;
    }

    public override string ToString()
    {
        return DisplayText;
    }

    /// <summary>
    /// Single() throws unless the list holds exactly one id, so this helper is only called from the
    /// one-site branch.
    /// </summary>
    private static string GetDisplayTextForSingleSite(IListObjectCache listObjectCache, List<int> ids)
    {
        return listObjectCache
            .Get<ListSite>(ids.Single())
            .DisplayValue;
    }
}
