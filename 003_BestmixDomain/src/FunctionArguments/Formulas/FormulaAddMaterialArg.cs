/*
 * Argument for adding one material to a formula. It extends the shared formula material argument
 * with an optional amount, and that property satisfies IHasAmount.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.Formulas;

public class FormulaAddMaterialArg : FormulaMaterialArg, IHasAmount
{
    public FormulaAddMaterialArg() { }

    public FormulaAddMaterialArg(
        NorrorelTypedId materialParentFormulaTypedId,
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        double? amount
    )
        : base(materialParentFormulaTypedId, materialTypedId, isConcentrate)
    {
        Amount = amount;
    }

    /// <summary>
    /// Passes null for the amount, so Amount stays null in this form.
    /// </summary>
    public FormulaAddMaterialArg(NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId materialTypedId, bool isConcentrate)
        : this(materialParentFormulaTypedId, materialTypedId, isConcentrate, null) { }

    public double? Amount { get; set; }
}
