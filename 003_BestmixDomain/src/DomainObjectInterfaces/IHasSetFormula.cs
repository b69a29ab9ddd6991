/*
 * A nullable formula id and a type name, settable one at a time or together through SetFormula.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSetFormula
    {
        int? FormulaId { get; set; }

        string FormulaTypeName { get; set; }

        void SetFormula(int? formulaId, string formulaTypeName);
    }
}
