/*
 * Adds settable lists of material and consolidated material constraint types, and an optional
 * filter string, to the two translated constraint-type contracts it inherits.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasConstraintTypes: IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>, IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>
{
    public List<BestmixFormulaMaterialConstraintType> ConstraintTypes { get; set; }
    public List<BestmixFormulaConsolidatedMaterialConstraintType> ConsolidatedConstraintTypes { get; set; }
    public string? PossibleConstraintTypesFilterValue { get; set; }
}
