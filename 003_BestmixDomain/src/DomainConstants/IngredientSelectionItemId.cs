/*
 * Integer ids for the sections of an ingredient that can be selected, from all items down to
 * general data, parameters, analysis, prices, origins, claims, measures and links.
 */
namespace Bestmix.Domain.DomainConstants;

public static class IngredientSelectionItemId
{
    /// <summary>
    /// Ids run from 1 to 32 with no gaps and none is 0, so an unset int matches no section.
    /// </summary>
    public const int AllItems = 1;
    public const int General = 2;
    public const int GeneralData = 3;
    public const int Descriptions = 4;
    public const int Memo = 5;
    public const int Parameters = 6;
    public const int Analysis = 7;
    /// <summary>
    /// Analysis, prices and origins each have separate base, site and customer ids, so selecting
    /// one scope doesn't select the others.
    /// </summary>
    public const int BaseAnalysis = 8;
    public const int SiteAnalysis = 9;
    public const int CustomerAnalysis = 10;
    public const int Prices = 11;
    public const int BasePrices = 12;
    public const int SitePrices = 13;
    public const int CustomerPrices = 14;
    public const int ProductionParameters = 15;
    public const int EnzymeInfo = 16;
    public const int Stock = 17;
    public const int ExternalConstraints = 18;
    public const int Combination = 19;
    public const int Ratio = 20;
    public const int Sum = 21;
    public const int Selections = 22;
    public const int Ghs = 23;
    public const int Allergens = 24;
    public const int Declaration = 25;
    public const int Sources = 26;
    public const int Origins = 27;
    public const int SiteOrigins = 28;
    public const int CustomerOrigins = 29;
    public const int Claims = 30;
    public const int Measures = 31;
    public const int Links = 32;
}
