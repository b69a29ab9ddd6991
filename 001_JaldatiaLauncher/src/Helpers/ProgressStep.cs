namespace Jaldatia.Launcher.Helpers;

/// <summary>
/// One weighted step of a ProgressTracker; every change of its percentage is reported to the tracker.
/// </summary>
public class ProgressStep
{
    public ProgressStep(string label, int weight)
    {
        Label = label;
        Weight = weight;
    }

    public event Action<ProgressStep>? Changed;

    public string Label { get; }
    public int Weight { get; }
    public int Percentage { get; private set; }

    public void SetPercentage(int percentage)
    {
        Percentage = percentage;
        Changed?.Invoke(this);
    }
}
