/*
 * Extends IHasInclusionRate with a flag for calculating analysis on the end product and an
 * update-constraints option. That option is settable as a name string but only readable as an
 * enum.
 */
using Bestmix.Domain.NorrorelEnums;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasPremixOption : IHasInclusionRate
{
    bool CalculateAnalysisOnEndProduct { get; set; }

    string UpdateConstraintsOptionName { get; set; }

    PremixFormulaUpdateConstraintsOption UpdateConstraintsOption { get; }
}
