/*
 * Holds a factor fixed at construction and a ConstraintResponse that starts null and may be set
 * later.
 */
namespace Bestmix.Domain.Dtos.Solver;

public class RestartLocalConsolidatedMaterialData
{
    public ConstraintResponse ConstraintResponse { get; set; }

    public double Factor { get; }

    public RestartLocalConsolidatedMaterialData(double factor)
    {
        ConstraintResponse = null;
        Factor = factor;
    }
}
