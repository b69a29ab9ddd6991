/*
 * Holds the post-processing choices for one product ingredient, in two groups: an analysis mode
 * with an optional analysis template id and the site and customer used for the analysis overlay,
 * then a price mode with a save-price flag, a displayed total price, a pricelist and the site and
 * customer used for the price overlay.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;

public class PostProcessingIngredientProperties
{
    public string PostProcessingAnalysisModeName { get; set; }
    public int? AnalysisTemplateId { get; set; }
    public ListSite SiteForAnalysisOverlay { get; set; }
    public ListCustomer CustomerForAnalysisOverlay { get; set; }
    
    public string PostProcessingPriceModeName { get; set; }
    public bool SavePrice { get; set; }
    public double? VisualTotalPriceOnProduct { get; set; }
    
    public ListIngredientPricelist Pricelist{ get; set; }
    public ListSite SiteForPriceOverlay { get; set; }
    public ListCustomer CustomerForPriceOverlay { get; set; }
}
