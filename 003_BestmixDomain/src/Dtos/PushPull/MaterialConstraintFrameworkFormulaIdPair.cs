/*
 * Binds a material constraint, identified by its typed Id, to the framework formula info for its
 * limits and its min/max. It declares no members of its own and passes both infos straight to the
 * base.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Domain.Dtos.PushPull;

public class MaterialConstraintFrameworkFormulaIdPair : ConstraintFrameworkFormulaIdPairBase<NorrorelTypedId>
{
    public MaterialConstraintFrameworkFormulaIdPair()
    {
        
    }

    public MaterialConstraintFrameworkFormulaIdPair(NorrorelTypedId constraintTypedId, FrameworkFormulaInfo limitsFrameworkFormulaInfo, FrameworkFormulaInfo minMaxFrameworkFormulaInfo) : base(constraintTypedId, limitsFrameworkFormulaInfo, minMaxFrameworkFormulaInfo)
    {
        
    }
}
