namespace Bestmix.Reporting.Helpers;

/// <summary>
/// Reads a tri-state flag: only an explicit true counts.
/// </summary>
public static class BooleanExtensions
{
    public static bool IsTrue(this bool? value)
    {
        return value == true;
    }
}
