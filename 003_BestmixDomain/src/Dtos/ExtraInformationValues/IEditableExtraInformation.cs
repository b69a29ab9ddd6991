/*
 * Holds one untyped extra-information value that can be edited, and is disposable.
 */
using System;

namespace Bestmix.Domain.Dtos.ExtraInformationValues;

public interface IEditableExtraInformation : IDisposable
{
    object? Value { get; set; }
}
