/*
 * Argument naming ingredient ids and site ids for deleting overlays per site. Both lists are
 * stored as passed, without copying or checks.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.IngredientOverlays;

public class DeleteOverlaysForSitesArg : CustomFunctionArgument
{
    public DeleteOverlaysForSitesArg(List<int> ingredientIds, List<int> siteIds)
    {
        IngredientIds = ingredientIds;
        SiteIds = siteIds;
    }

    public List<int> IngredientIds { get; set; }

    public List<int> SiteIds { get; set; }
}
