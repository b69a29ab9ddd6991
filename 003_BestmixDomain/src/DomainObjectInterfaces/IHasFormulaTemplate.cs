/*
 * Contract for a settable nullable template id and its read-only nullable FormulaTemplate.
 */
#nullable enable

using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasFormulaTemplate
    {
        int? TemplateId { get; set; }

        FormulaTemplate? FormulaTemplate { get; }
    }
}
