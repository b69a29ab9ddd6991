/*
 * Holds a factor fixed at construction and a ConstraintResponse that starts null.
 */
namespace Bestmix.Domain.Dtos.Solver;

public class RestartLocalNutrientData
{
    public ConstraintResponse ConstraintResponse { get; set; }

    public double Factor { get; }

    public RestartLocalNutrientData(double factor)
    {
        ConstraintResponse = null;
        Factor = factor;
    }
}
