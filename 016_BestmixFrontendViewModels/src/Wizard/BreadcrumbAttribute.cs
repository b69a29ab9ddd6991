namespace Bestmix.Frontend.ViewModels.Wizard;

/// <summary>
/// Marks the member of a wizard page whose value names the page in the wizard's breadcrumb.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class BreadcrumbAttribute : Attribute
{
}
