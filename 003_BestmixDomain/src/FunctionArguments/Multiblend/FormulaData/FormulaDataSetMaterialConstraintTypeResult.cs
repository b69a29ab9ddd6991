/*
 * Returns the state after a material constraint type change: the main formula id, a composition
 * value, the material and main material constraint objects, and a list pairing node ids with main
 * visual amounts.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.Nodes;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetMaterialConstraintTypeResult : CustomFunctionArgument
{
	public FormulaDataSetMaterialConstraintTypeResult(
		NorrorelTypedId mainFormulaTypedId,
		CompositionValue compositionValue,
		MaterialConstraint materialConstraint,
		MainMaterialConstraint mainMaterialConstraint,
		List<NodeIdWithVisualAmountsMainNodeData> nodeIdsWithVisualAmountsMain)
	{
		MainFormulaTypedId = mainFormulaTypedId;
		CompositionValue = compositionValue;
		MaterialConstraint = materialConstraint;
		MainMaterialConstraint = mainMaterialConstraint;
		NodeIdsWithVisualAmountsMain = nodeIdsWithVisualAmountsMain;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
	public CompositionValue CompositionValue { get; }
	public MaterialConstraint MaterialConstraint { get; }
	public MainMaterialConstraint MainMaterialConstraint { get; }
	/// <summary>
	/// The list is stored by reference, not copied. The getter hands out that same instance, so
	/// callers can add or remove items even though the property has no setter.
	/// </summary>
	public List<NodeIdWithVisualAmountsMainNodeData> NodeIdsWithVisualAmountsMain { get; }
}
