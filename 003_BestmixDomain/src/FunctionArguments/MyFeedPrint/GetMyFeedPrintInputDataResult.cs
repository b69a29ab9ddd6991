using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos.MyFeedPrint;

namespace Bestmix.Domain.FunctionArguments.MyFeedPrint;

public class GetMyFeedPrintInputDataResult : CustomFunctionArgument
{
    public MyFeedPrintData MyFeedPrintData { get; }
    public IngredientSiteOrigin SiteOrigin { get; }

    /// <summary>
    /// Holds a single site origin, unlike the CalveTix result, which holds lists.
    /// </summary>
    public GetMyFeedPrintInputDataResult(MyFeedPrintData myFeedPrintData, IngredientSiteOrigin siteOrigin)
    {
        MyFeedPrintData = myFeedPrintData;
        SiteOrigin = siteOrigin;
    }
}
