/*
 * Bundles several single-material additions into one argument. Proportionally defaults to false,
 * the list is fixed at construction, and the default constraint type name is set afterwards.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas;

public class FormulaAddMaterialsArg : CustomFunctionArgument
{
    public FormulaAddMaterialsArg(List<FormulaAddMaterialArg> materials, bool proportionally = false)
    {
        Materials = materials;
        Proportionally = proportionally;
    }

    public List<FormulaAddMaterialArg> Materials { get; private set; }

    public string DefaultConstraintTypeName { get; set; }

    public bool Proportionally { get; set; }
}
