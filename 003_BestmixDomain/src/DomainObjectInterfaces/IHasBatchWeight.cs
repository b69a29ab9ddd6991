/*
 * Settable batch weight and a separate visual batch weight, both nullable.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasBatchWeight
{
    double? BatchWeight { get; set; }
    double? VisualBatchWeight { get; set; }
}
