/*
 * Bundles the DairySim data with five cross-reference tables into one mutable object. Those tables
 * are for customers, coefficient sets, nutrients, input parameters and result parameters. The
 * object can be filled through the full constructor or one property at a time.
 */
using Bestmix.Domain.Dtos.DairySim;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Equations.DairySim;

public class DairySimInputData
{
    public DairySimData DairySimData { get; set; }
    
    public CrossReferenceTable CustomerCrossReference { get; set; }
    
    public CrossReferenceTable CoefficientSetCrossReference  { get; set; }
    
    public CrossReferenceTable NutrientCrossReference { get; set; }
    
    public CrossReferenceTable   InputParameterCrossReference  { get; set; }
    
    public CrossReferenceTable   ResultParameterCrossReference  { get; set; }
    
    /// <summary>
    /// Leaves every property null, so callers using this constructor must set each property before
    /// the object is read.
    /// </summary>
    public DairySimInputData()
    {
        
    }

    /// <summary>
    /// Stores each argument as given, with no null checks.
    /// </summary>
    public DairySimInputData(DairySimData dairySimData, CrossReferenceTable customerCrossReference, CrossReferenceTable coefficientSetCrossReference, CrossReferenceTable nutrientCrossReference, CrossReferenceTable inputParameterCrossReference, CrossReferenceTable resultParameterCrossReference)
    {
        DairySimData = dairySimData;
        CustomerCrossReference = customerCrossReference;
        CoefficientSetCrossReference = coefficientSetCrossReference;
        NutrientCrossReference = nutrientCrossReference;
        InputParameterCrossReference = inputParameterCrossReference;
        ResultParameterCrossReference = resultParameterCrossReference;
    }
}
