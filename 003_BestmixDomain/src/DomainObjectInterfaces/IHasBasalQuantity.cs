/*
 * Adds a settable basal quantity and its visual counterpart to a quantity.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasBasalQuantity: IHasQuantity
{
    double? BasalQuantity { get; set; }

    double? VisualBasalQuantity { get; set; }
}
