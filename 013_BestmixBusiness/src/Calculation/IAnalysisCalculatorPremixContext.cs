/*
 * Declares premix settings: an end-product analysis flag and an optional inclusion rate.
 */
namespace Bestmix.Business.Calculation;

public interface IAnalysisCalculatorPremixContext
{
    bool CalculateAnalysisOnEndProduct { get; }

    double? InclusionRate { get; }
}
