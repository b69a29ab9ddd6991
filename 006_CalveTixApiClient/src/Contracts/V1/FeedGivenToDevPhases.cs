namespace CalveTix.ApiClient.Contracts.V1;

/// <summary>
/// Known phase name values.
/// </summary>
public static class FeedGivenToDevPhases
{
    /// <summary>
    /// These are phase names for pig feeding, not broiler phase labels.
    /// </summary>
    public const string Fattening = "fattening";
    public const string Piglet    = "piglet";
}
