namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

/// <summary>
/// Shared state of a list report whose nutrient selection can be filled from the user's nutrient
/// selection table when the configuration names none.
/// </summary>
public interface IHasFillableNutrients
{
}
