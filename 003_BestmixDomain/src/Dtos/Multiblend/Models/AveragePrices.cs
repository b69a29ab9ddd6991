/*
 * Carries an ingredient id, its general price and its per-site prices keyed by site id.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Models;

public class AveragePrices
{
    public int IngredientId { get; set; }
    public double VisualGeneralPrice { get; set; }
    public List<(int SiteId, double VisualSitePrice)> SitePrices { get; set; }
}
