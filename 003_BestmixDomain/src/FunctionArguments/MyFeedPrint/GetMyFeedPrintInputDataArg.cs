/*
 * Passes ingredient–site id pairs, with Item1 the ingredient and Item2 the site, for fetching
 * MyFeedPrint input data. The list is stored by reference.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.MyFeedPrint;

public class GetMyFeedPrintInputDataArg : CustomFunctionArgument
{
    /// <summary>
    /// Key Item1 = IngredientId, item2 = SiteId
    /// </summary>
    public List<System.Tuple<int, int>> SiteOrigins { get; }

    public GetMyFeedPrintInputDataArg(List<System.Tuple<int, int>> siteOrigins)
    {
        SiteOrigins = siteOrigins;
    }
}
