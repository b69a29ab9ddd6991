namespace Bestmix.Frontend.ViewModels.Main.Formulas.Enums
{
	/// <summary>
	/// A Multiblend has two views, the first with 'FormulaComposition' and grid for formulas, and the second with the formula 'Analysis'.
	/// Both fields can be provided with translations, which is for companyspecifics. Therefore an enum, so the Caliburn Micro framework specific BindableProperty only need to be aware of this enum,
	/// and not of the property in the viewmodel, which always is one of the enum values.
	/// </summary>
	public enum EFocusedScreenSection
	{
		/// <summary>
		/// None is the default value, meaning no section has focus.
		/// </summary>
		None,
		FormulaComposition,
		FormulaAnalysis,
	}
}
