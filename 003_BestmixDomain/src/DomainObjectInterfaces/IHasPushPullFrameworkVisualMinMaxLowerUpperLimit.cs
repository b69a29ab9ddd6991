/*
 * Contract for settable Visual minimum, maximum, lower and upper limits. The names match the first
 * four members of IHasMaterialConstraintsDecoration.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
    {
        double? VisualMinimum { get; set; }
    
        double? VisualMaximum { get; set; }
    
        double? VisualLowerLimit { get; set; }
    
        double? VisualUpperLimit { get; set; }
    }
}
