// Cache of the PropertyChangedEventArgs instances FormulaSaveDialogViewModel raises (one per property).
using System.ComponentModel;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Holds one PropertyChangedEventArgs per property in a static readonly field, so each change
/// notification reuses the same instance instead of allocating a new one. Each field is built with
/// nameof on itself, so its PropertyName is exactly the field's own name. A WPF binding matches on
/// that string, so a field must keep the same name as the property it announces; renaming only one
/// of the two stops updates without any error.
/// </summary>
internal static class PropertyChangedEventArgsCache
{
	/// <summary>
	/// The fields are in alphabetical order and none reads another during static initialisation, so
	/// reordering them changes nothing. A new notifying property needs a new field here whose name
	/// matches it exactly.
	/// </summary>
	public static readonly PropertyChangedEventArgs AllSubRecipesFixed = new PropertyChangedEventArgs(nameof(AllSubRecipesFixed));

	public static readonly PropertyChangedEventArgs AllSubRecipesManual = new PropertyChangedEventArgs(nameof(AllSubRecipesManual));

	public static readonly PropertyChangedEventArgs AskReasonForChangeForAllergens = new PropertyChangedEventArgs(nameof(AskReasonForChangeForAllergens));

	public static readonly PropertyChangedEventArgs AskReasonForChangeForAnalysisValues = new PropertyChangedEventArgs(nameof(AskReasonForChangeForAnalysisValues));

	public static readonly PropertyChangedEventArgs AskReasonForChangeForClaims = new PropertyChangedEventArgs(nameof(AskReasonForChangeForClaims));

	public static readonly PropertyChangedEventArgs AskReasonForChangeForComposition = new PropertyChangedEventArgs(nameof(AskReasonForChangeForComposition));

	public static readonly PropertyChangedEventArgs AskReasonForChangeForConstraints = new PropertyChangedEventArgs(nameof(AskReasonForChangeForConstraints));

	public static readonly PropertyChangedEventArgs AskReasonForChangeForGeneral = new PropertyChangedEventArgs(nameof(AskReasonForChangeForGeneral));

	public static readonly PropertyChangedEventArgs AskReasonForChangeForParameters = new PropertyChangedEventArgs(nameof(AskReasonForChangeForParameters));

	public static readonly PropertyChangedEventArgs AskReasonForChangeForRecipeDeclaration = new PropertyChangedEventArgs(nameof(AskReasonForChangeForRecipeDeclaration));

	/// <summary>
	/// Unlike its neighbours, this name has no For before ParameterSettings. The string is taken
	/// verbatim, so it only reaches a binding on a property spelled exactly the same way.
	/// </summary>
	public static readonly PropertyChangedEventArgs AskReasonForChangeParameterSettings = new PropertyChangedEventArgs(nameof(AskReasonForChangeParameterSettings));

	public static readonly PropertyChangedEventArgs CanCancel = new PropertyChangedEventArgs(nameof(CanCancel));

	public static readonly PropertyChangedEventArgs CanChangeSwingSaving = new PropertyChangedEventArgs(nameof(CanChangeSwingSaving));

	public static readonly PropertyChangedEventArgs CanConfirm = new PropertyChangedEventArgs(nameof(CanConfirm));

	public static readonly PropertyChangedEventArgs DisplayToken = new PropertyChangedEventArgs(nameof(DisplayToken));

	public static readonly PropertyChangedEventArgs FormulaSaveDialogArg = new PropertyChangedEventArgs(nameof(FormulaSaveDialogArg));

	public static readonly PropertyChangedEventArgs MainFormula = new PropertyChangedEventArgs(nameof(MainFormula));

	public static readonly PropertyChangedEventArgs ReasonForChange = new PropertyChangedEventArgs(nameof(ReasonForChange));

	public static readonly PropertyChangedEventArgs ReasonForChangeVisible = new PropertyChangedEventArgs(nameof(ReasonForChangeVisible));

	public static readonly PropertyChangedEventArgs SaveConstraints = new PropertyChangedEventArgs(nameof(SaveConstraints));

	public static readonly PropertyChangedEventArgs SaveFixed = new PropertyChangedEventArgs(nameof(SaveFixed));

	public static readonly PropertyChangedEventArgs SaveManual = new PropertyChangedEventArgs(nameof(SaveManual));

	public static readonly PropertyChangedEventArgs SavePrices = new PropertyChangedEventArgs(nameof(SavePrices));

	public static readonly PropertyChangedEventArgs SaveSwing = new PropertyChangedEventArgs(nameof(SaveSwing));

	public static readonly PropertyChangedEventArgs ShowPrices = new PropertyChangedEventArgs(nameof(ShowPrices));

	public static readonly PropertyChangedEventArgs SubRecipeOptionsFormContext = new PropertyChangedEventArgs(nameof(SubRecipeOptionsFormContext));
}
