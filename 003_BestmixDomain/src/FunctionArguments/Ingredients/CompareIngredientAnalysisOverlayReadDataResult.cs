/*
 * Holds the result of comparing an ingredient's overlay analysis values, calculated against values
 * read from a table, per site and per customer. Each row covers one nutrient for either a site or
 * a customer. The row's factory methods set only one of SiteId and CustomerId. Site and customer
 * differences sit in separate lists, and their union is exposed through a view that is not
 * serialized, next to the lists of compared sites and customers.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Customers;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class CompareIngredientAnalysisOverlayReadDataResult
{
    public int IngredientId { get; set; }
    
    /// <summary>
    /// Rebuilt on every read as site rows followed by customer rows. JsonIgnore keeps these rows
    /// from being written a second time. Concat throws if either list property has been set to
    /// null.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public IEnumerable<CompareIngredientAnalysisOverlayReadDataRow> Differences 
        => SiteOverlayDifferences.Concat(CustomerOverlayDifferences);
    
    public List<CompareIngredientAnalysisOverlayReadDataRow> SiteOverlayDifferences { get; set; } = new();
    public List<CompareIngredientAnalysisOverlayReadDataRow> CustomerOverlayDifferences { get; set; } = new();

    public List<int> ComparedSites { get; set; } = new();
    /// <summary>
    /// Customers compared by id because they have their own overlay values.
    /// </summary>
    public List<int> ComparedCustomersHavingOwnOverlay { get; set; } = new();
    /// <summary>
    /// Customers with no own values, recorded with the site they inherit everything from.
    /// </summary>
    public List<CustomerOverlaySite> ComparedCustomersInheritingAllValuesFromSite { get; set; } = new();
    public List<CompareIngredientAnalysisOverlayReadDataRow> ComparedSiteOverlayValues { get; set; } = new();
    public List<CompareIngredientAnalysisOverlayReadDataRow> ComparedCustomerOverlayValues { get; set; } = new();
}

public class CompareIngredientAnalysisOverlayReadDataRow
{
    /// <summary>
    /// Sets SiteId and leaves CustomerId null, which marks this as a site row. Each value is
    /// nullable, so one side can be missing, for example a calculated 12.5 with a read-table value
    /// of null.
    /// </summary>
    public static CompareIngredientAnalysisOverlayReadDataRow CreateSiteRow(int siteId, int nutrientId, 
        double? valueOnProductCalculated, double? valueOnProductReadTable, 
        double? valueOnDryMatterCalculated, double? valueOnDryMatterReadTable)
    {
    
        return new CompareIngredientAnalysisOverlayReadDataRow
        {
            SiteId = siteId,
            NutrientId = nutrientId,
            ValueOnProductCalculated = valueOnProductCalculated,
            ValueOnProductReadTable = valueOnProductReadTable,
            ValueOnDryMatterCalculated = valueOnDryMatterCalculated,
            ValueOnDryMatterReadTable = valueOnDryMatterReadTable
        };
    }
    
    /// <summary>
    /// Mirror of CreateSiteRow that sets CustomerId and leaves SiteId null.
    /// </summary>
    public static CompareIngredientAnalysisOverlayReadDataRow CreateCustomerRow(int customerId, int nutrientId, 
        double? valueOnProductCalculated, double? valueOnProductReadTable, 
        double? valueOnDryMatterCalculated, double? valueOnDryMatterReadTable)
    {
    
        return new CompareIngredientAnalysisOverlayReadDataRow
        {
            CustomerId = customerId,
            NutrientId = nutrientId,
            ValueOnProductCalculated = valueOnProductCalculated,
            ValueOnProductReadTable = valueOnProductReadTable,
            ValueOnDryMatterCalculated = valueOnDryMatterCalculated,
            ValueOnDryMatterReadTable = valueOnDryMatterReadTable
        };
    }
    
    /// <summary>
    /// Rows built by object initializer instead of the factories can have both ids set, or neither.
    /// </summary>
    public int? SiteId { get; set; }
    public int? CustomerId { get; set; }
    public int NutrientId { get; set; }
    public double? ValueOnProductCalculated { get; set; }
    public double? ValueOnProductReadTable { get; set; }
    public double? ValueOnDryMatterCalculated { get; set; }
    public double? ValueOnDryMatterReadTable { get; set; }
}
