/*
 * Holds an optional minimum and maximum; either may be null, and both stay settable.
 */
namespace Bestmix.Domain.Dtos.Solver;

public class RestartLocalSwingData
{
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }

    public RestartLocalSwingData(double? minimum, double? maximum)
    {
        Minimum = minimum;
        Maximum = maximum;
    }
}
