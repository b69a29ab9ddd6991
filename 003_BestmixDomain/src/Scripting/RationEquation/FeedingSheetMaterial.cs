/*
 * Ration-equation script type for feeding sheet materials, adding nothing to its base.
 */
using Bestmix.Domain.Scripting.Common.Enums;
using Norrorel.Framework.Demystification;

namespace Bestmix.Domain.Scripting.RationEquation
{
    [Demystify]
    public sealed class FeedingSheetMaterial : Base.Dtos.FeedingSheetMaterial
    {
    }
}
