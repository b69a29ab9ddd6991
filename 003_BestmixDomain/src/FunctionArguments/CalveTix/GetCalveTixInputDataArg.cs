using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.CalveTix;

public sealed class GetCalveTixInputDataArg : CustomFunctionArgument
{
    /// <summary>
    /// Customers come first in the parameters but are assigned second. Both lists have the same
    /// type, so swapped arguments still compile.
    /// </summary>
    public GetCalveTixInputDataArg(List<Tuple<int, int>> customerOrigins, List<Tuple<int, int>> siteOrigins)
    {
        SiteOrigins = siteOrigins;
        CustomerOrigins = customerOrigins;
    }
    
    /// <summary>
    /// Key Item1 = IngredientId, item2 = CustomerId
    /// </summary>
    public List<Tuple<int, int>> CustomerOrigins { get; }

    /// <summary>
    /// Key Item1 = IngredientId, item2 = SiteId
    /// </summary>
    public List<Tuple<int, int>> SiteOrigins { get; }
}
