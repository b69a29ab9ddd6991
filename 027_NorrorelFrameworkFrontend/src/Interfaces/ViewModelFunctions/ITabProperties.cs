namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

/// <summary>
/// Marks a view model that is shown as a tab.
/// </summary>
public interface ITabProperties
{
}
