/*
 * Bundles the inputs of a Sustell calculation into one object: the Sustell data, formula origins,
 * an analysis calculator, six cross reference tables and the unit system. It can be filled through
 * its settable properties after the parameterless constructor, or all at once through the full
 * constructor. The full constructor copies each argument into the matching property without
 * checking any of them.
 */
using Bestmix.Business.Calculation;
using Bestmix.Domain.Dtos.Sustell;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Equations;

public class SustellInputData
{
    public SustellData SustellData { get; set; }

    public FormulaOrigins FormulaOrigins { get; set; }

    public AnalysisCalculator AnalysisCalculator { get; set; }

    public CrossReferenceTable InputParameterCrossReference { get; set; }
    public CrossReferenceTable IngredientCrossReference { get; set; }

    public CrossReferenceTable ResultParameterCrossReference { get; set; }

    public CrossReferenceTable OriginCrossReference { get; set; }

    public CrossReferenceTable AnimalTypeCrossReference { get; set; }

    public CrossReferenceTable NutrientCrossReference { get; set; }

    public UnitSystem UnitSystem { get; set; }

    /// <summary>
    /// Leaves every property at its default, so an object initializer can set them one at a time.
    /// </summary>
    public SustellInputData()
    {
    }

    /// <summary>
    /// The six CrossReferenceTable parameters share one type, so passing two of them in swapped
    /// order still compiles and sends lookups to the wrong table.
    /// </summary>
    public SustellInputData(SustellData sustellData, FormulaOrigins formulaOrigins,
        AnalysisCalculator analysisCalculator, CrossReferenceTable inputParameterCrossReference,
        CrossReferenceTable ingredientCrossReference, CrossReferenceTable resultParameterCrossReference,
        CrossReferenceTable originCrossReference,
        CrossReferenceTable animalTypeCrossReference, CrossReferenceTable nutrientCrossReference,
        UnitSystem unitSystem)
    {
        SustellData = sustellData;
        FormulaOrigins = formulaOrigins;
        AnalysisCalculator = analysisCalculator;
        InputParameterCrossReference = inputParameterCrossReference;
        IngredientCrossReference = ingredientCrossReference;
        ResultParameterCrossReference = resultParameterCrossReference;
        OriginCrossReference = originCrossReference;
        AnimalTypeCrossReference = animalTypeCrossReference;
        NutrientCrossReference = nutrientCrossReference;
        UnitSystem = unitSystem;
    }
}
