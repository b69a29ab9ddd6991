/*
 * Lists fetch modes as power-of-two flags so that they can be combined.
 */
using System;

namespace Norrorel.Framework.Backend.Repositories;

[Flags]
public enum EntityFieldMode
{
    AllFields = 1,
    AllFieldsWithoutDescriptions = 2,
    OnlyAlwaysAvailableFields = 4,
    OnlyAlwaysAvailableFieldsWithoutDescriptions = 8,
    SpecifiedFields = 16,
    SpecifiedFieldsOld = 32,
    DomainKeyFields = 64,
    ExcludedFields = 128,
    /// <summary>
    /// Combines 16 and 4, giving the value 20.
    /// </summary>
    SpecifiedAndAlwaysAvailableFields = SpecifiedFields | OnlyAlwaysAvailableFields
}
