namespace Bestmix.Frontend.ViewModels.Wizard;

/// <summary>
/// Marks a wizard page that belongs to the wizard's scope: it shares the wizard's state with the
/// pages beside it.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AddToScopeAttribute : Attribute
{
}
