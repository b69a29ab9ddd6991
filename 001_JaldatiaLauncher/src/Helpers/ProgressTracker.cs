/*
 * Combines weighted steps into one overall percentage. Each step registered through Add raises
 * Changed, and the tracker then recomputes the weighted average and reports it with the label of
 * the step that changed.
 */
namespace Jaldatia.Launcher.Helpers;

public class ProgressTracker
{
    private readonly Action<int, string> _reportOverallProgress;
    private readonly List<ProgressStep> _steps = [];

    public ProgressTracker(Action<int, string> reportOverallProgress)
    {
        _reportOverallProgress = reportOverallProgress;
    }

    public ProgressStep Add(string label, int weight)
    {
        var step = new ProgressStep(label, weight);
        step.Changed += OnStepChanged;
        _steps.Add(step);
        return step;
    }

    private void OnStepChanged(ProgressStep changed)
    {
        var totalWeight = _steps.Sum(s => s.Weight);
        if (totalWeight == 0)
        {
            _reportOverallProgress(0, changed.Label);
            return;
        }

        double weightedSum = 0;
        foreach (var step in _steps)
        {
            weightedSum += step.Weight * step.Percentage;
        }

        // Example: a step of weight 30 at Percentage 100 and one of weight 70 at 50 give (3000 +
        // 3500) / 100 = 65.
        var overall = (int)Math.Round(weightedSum / totalWeight);
        _reportOverallProgress(overall, changed.Label);
    }
}
