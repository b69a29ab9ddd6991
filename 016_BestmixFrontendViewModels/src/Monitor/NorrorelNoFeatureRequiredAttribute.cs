namespace Bestmix.Frontend.ViewModels.Monitor;

/// <summary>
/// Marks a monitor screen that is open to every user, whatever features the licence holds.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class NorrorelNoFeatureRequiredAttribute : Attribute
{
}
