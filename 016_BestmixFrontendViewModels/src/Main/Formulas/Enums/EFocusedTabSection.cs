/*
 * Enumerates the tab sections that can be marked as focused, besides None.
 */
namespace Bestmix.Frontend.ViewModels.Main.Formulas.Enums
{
	public enum EFocusedTabSection
	{
		None,
		Composition,
		ConsolidatedComposition,
	}
}
