/*
 * Fills and propagates site price overlays down the site hierarchy rooted at id -1.
 * AddMissingOverlays walks depth-first from the root and adds an empty overlay for every site
 * lacking one. ApplyOverlayInheritance then walks the same tree, carrying the nearest ancestor's
 * own BaseValue downward so each site without a value takes it and records the source site.
 * Inheritance indexes the dictionary directly, so the missing entries must be added first.
 */
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.IngredientPricelistOverlays;

public class SiteOverlayPricesCalculator
{
    private readonly Hierarchy<ListSite> _siteHierarchy;

    public SiteOverlayPricesCalculator(Hierarchy<ListSite> siteHierarchy)
    {
        _siteHierarchy = siteHierarchy;
    }

    public void AddMissingOverlays(Dictionary<int, SitePriceOverlayValue> overlaysBySiteId)
    {
        ListSite rootSite = _siteHierarchy.GetById(-1);
        AddMissingOverlaysRecursive(overlaysBySiteId, rootSite);
    }

    private void AddMissingOverlaysRecursive(Dictionary<int, SitePriceOverlayValue> overlaysBySiteId, ListSite site)
    {
        if (!overlaysBySiteId.TryGetValue(site.Id, out var overlay))
        {
            SitePriceOverlayValue newOverlay = new SitePriceOverlayValue
            {
                SiteId = site.Id,
            };
            overlaysBySiteId.Add(site.Id, newOverlay);
        }

        // Depth 1 returns direct children only; the recursion reaches the deeper levels.
        List<int> children = _siteHierarchy.GetChildren(site.Id, 1);

        foreach (int childId in children)
        {
            ListSite childSite = _siteHierarchy.GetById(childId);
            AddMissingOverlaysRecursive(overlaysBySiteId, childSite);
        }
    }

    public void ApplyOverlayInheritance(Dictionary<int, SitePriceOverlayValue> overlaysBySiteId)
    {
        // The root starts with no inherited value, and the -1 source id is used only once some
        // site supplies a value.
        ApplyOverlayInheritanceRecursive(overlaysBySiteId, -1, null, -1);
    }

    private void ApplyOverlayInheritanceRecursive(Dictionary<int, SitePriceOverlayValue> overlaysBySiteId, int siteId, double? inheritedValue, int inheritedFromSiteId)
    {
        // The Dictionary indexer throws KeyNotFoundException for a site without an entry, hence
        // the need for AddMissingOverlays beforehand.
        SitePriceOverlayValue currentOverlay = overlaysBySiteId[siteId];

        // A site with its own, non-inherited value becomes the source for its subtree. For
        // example, root 5, child A null, grandchild B 8: A gets 5 from -1, while B keeps 8 and
        // passes 8 on to its children with B as the source.
        if (currentOverlay.BaseValue is not null && currentOverlay.InheritedFromSiteId is null)
        {
            inheritedValue = currentOverlay.BaseValue;
            inheritedFromSiteId = siteId;
        }
        else if (inheritedValue is not null)
        {
            currentOverlay.BaseValue = inheritedValue;
            currentOverlay.InheritedFromSiteId = inheritedFromSiteId;
        }

        List<int> children = _siteHierarchy.GetChildren(siteId, 1);
        foreach (int childId in children)
        {
            ApplyOverlayInheritanceRecursive(overlaysBySiteId, childId, inheritedValue, inheritedFromSiteId);
        }
    }
}
