/*
 * Two plain data carriers for a product overview. One holds a nutrient's analysis value for a
 * product, both on dry matter and on product. The other holds a nutrient constraint's type name
 * with its optional value, limits and target.
 */
namespace Bestmix.Domain.Dtos.Formulas;

public class ProductOverviewAnalysisDto
{
    public ProductOverviewAnalysisDto()
    {
    }

    #region Properties

    public int ProductId { get; set; }

    public int NutrientId { get; set; }

    public double? ValueOnDryMatter { get; set; }

    public double? ValueOnProduct { get; set; }

    #endregion
}

public class ProductOverviewAnalysisAndNutrientConstraintDto
{
    public ProductOverviewAnalysisAndNutrientConstraintDto()
    {
    }

    #region Properties

    public int ProductId { get; set; }

    public int NutrientId { get; set; }

    /// <summary>
    /// The constraint type is carried as a name string rather than a typed value, and every numeric
    /// part of it may be null.
    /// </summary>
    public string ConstraintTypeName { get; set; }

    public double? Value { get; set; }

    public double? Minimum { get; set; }

    public double? Maximum { get; set; }

    public double? LowerLimit { get; set; }

    public double? UpperLimit { get; set; }

    public double? Target { get; set; }

    #endregion
}
