/*
 * Contract for a single parameter value: the parameter id and its ListParameter, a HasValue flag,
 * the value as a nullable object, and its data type name.
 */
using Bestmix.Domain.ListObjects;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasParameterValue
{
    int ParameterId { get; }

    ListParameter? Parameter { get; }

    bool HasValue { get; }

    object? Value { get; }

    string DataTypeName { get; }
}
