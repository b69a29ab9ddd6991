using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

/// <summary>
/// Names one material inside a parent formula without naming the main formula, for use from the
/// consolidated view.
/// </summary>
public class FormulaDataConsolidatedMaterialArg : CustomFunctionArgument
{
	public FormulaDataConsolidatedMaterialArg(NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId materialTypedId, bool isConcentrate)
	{
		// The parent id is checked before it is stored, so an instance never holds a null parent.
		// The material id is not checked.
		Ensure.NotNull(materialParentFormulaTypedId, "The parentFormula typedId cannot be null. If the material is from a main formula, then it should be the TypedId of the main formula.");
		MaterialParentFormulaTypedId = materialParentFormulaTypedId;
		MaterialTypedId = materialTypedId;
		IsConcentrate = isConcentrate;
	}

	/// <summary>
	/// <para>The parentFormula typedId cannot be null. If the material is from a main formula, then it should be the TypedId of the main formula.</para>
	/// </summary>
	public NorrorelTypedId MaterialParentFormulaTypedId { get; }
	public NorrorelTypedId MaterialTypedId { get; }
	/// <summary>
	/// The same material can appear as a concentrate and as a plain material, so this flag is part
	/// of its identity.
	/// </summary>
	public bool IsConcentrate { get; }
}
