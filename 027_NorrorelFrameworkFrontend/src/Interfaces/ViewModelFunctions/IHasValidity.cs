using System.Collections.Generic;
using Norrorel.Framework.DomainObjects;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

/// <summary>
/// This property is used to validate Screens and the controls within them
/// </summary>
public interface IHasValidity
{
    /// <summary>
    /// Makes the IHasValidity object check for validation errors and mark all control accordingly 
    /// </summary>
    void NotifyValidation();

    /// <summary>
    /// Returns if this IHasValidity class has validation errors currently. 
    /// </summary>
    bool HasValidationErrors { get; }

    /// <summary>
    /// Make the IHasValidity object check for validation errors and returns the field errors for fields that has validation errors
    /// </summary>
    NorrorelFieldErrors ValidationErrors { get; }

    /// <summary>
    /// A reference for fields that this IHasValidity object should not validate
    /// </summary>
    HashSet<string> ValidationFieldNamesToExclude { get; }
}
