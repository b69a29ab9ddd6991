/*
 * Adds a use flag and a nullable constraint type name to the min/max and limits contract.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasPushPullFrameworkConstraint : IHasMinMaxLowerUpperLimit, IHasMinMax
    {
        bool Use { get; set; }
   
        string? ConstraintTypeName { get; set; }
    }
}
