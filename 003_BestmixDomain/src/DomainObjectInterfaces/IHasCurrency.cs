/*
 * Optional currency chosen by id, returned as a nullable ListUnit.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasCurrency
{
    int? CurrencyId { get; set; }
    ListUnit? Currency { get; }
}
