/*
 * Carries the ids that locate one material inside a main formula, plus a concentrate flag. Other
 * argument types here embed it to say which material they change, and its properties are get-only,
 * so it cannot change after construction.
 */
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataMaterialArg : CustomFunctionArgument
{
	public FormulaDataMaterialArg(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialParentFormulaTypedId,
		NorrorelTypedId materialTypedId, bool isConcentrate = false)
	{
		// Only the two formula ids go through Ensure.NotNull; the material id and the flag are
		// stored unchecked.
		Ensure.NotNull(mainFormulaTypedId, "The mainFormula typedId cannot be null.");
		MainFormulaTypedId = mainFormulaTypedId;
		// A material taken straight from the main formula repeats the main formula's id here, so
		// both ids may be equal.
		Ensure.NotNull(materialParentFormulaTypedId, "The parentFormula typedId cannot be null. If the material is from a main formula, then it should be the TypedId of the main formula.");
		MaterialParentFormulaTypedId = materialParentFormulaTypedId;
		MaterialTypedId = materialTypedId;
		IsConcentrate = isConcentrate;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
	public NorrorelTypedId MaterialParentFormulaTypedId { get; }
	public NorrorelTypedId MaterialTypedId { get; }
	public bool IsConcentrate { get; }
}
