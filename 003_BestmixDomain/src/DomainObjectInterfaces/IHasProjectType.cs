/*
 * Contract for a settable project type name and its read-only enum form.
 */
using Bestmix.Domain.NorrorelEnums;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasProjectType
    {
        string? ProjectTypeName { get; set; }

        BestmixFormulaProjectSpecificType ProjectType { get; }
    }
}
