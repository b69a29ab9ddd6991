/*
 * Contract for a settable nullable project template id and its read-only FormulaProjectTemplate,
 * which can be null.
 */
#nullable enable

using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasFormulaProjectTemplate
    {
        int? ProjectTemplateId { get; set; }

        FormulaProjectTemplate? FormulaProjectTemplate { get; }
    }
}
