/*
 * Read-only script view of one feeding-sheet nutrient that exposes its Id as Nutrient, its Show
 * flag, and its constraint name as a nullable FeedingSheetNutrientConstraint; every getter
 * requires Source to be set.
 */
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Scripting.Common.Enums;

namespace Bestmix.Domain.Scripting.Common.Dtos;

public sealed class FeedingSheetNutrient
	: NorrorelScriptListObject<ScriptFormulaFeedingSheetNutrient>
{
	public int Nutrient =>
		GetProperty<int>(Source!.Id);

	public bool Show =>
		GetProperty<bool>(Source!.Show);

	public FeedingSheetNutrientConstraint? ConstraintType =>
		GetEnum<FeedingSheetNutrientConstraint>(Source!.BestmixFeedingSheetNutrientConstraintName);
}
