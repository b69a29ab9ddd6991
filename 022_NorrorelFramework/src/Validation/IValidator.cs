/*
 * Validates an entity on demand, either whole or for one or more named fields, and can subscribe
 * to an entity. The generic form adds typed overloads and exposes the subscribed entity. Being
 * IDisposable, a validator is meant to be disposed when no longer needed.
 */
using Norrorel.Framework.ApiInterfaces;

namespace Norrorel.Framework.Validation;

public interface IValidator : IDisposable
{
    /// <summary>
    /// Both Subscribe overloads default to ValidateDomainKeyFieldsClearAllOthers, not
    /// ValidateAllFields.
    /// </summary>
    void Subscribe(object entity, SubscriptionMode subscriptionMode = SubscriptionMode.ValidateDomainKeyFieldsClearAllOthers);
    void Unsubscribe();
    Task Validate(object entity);
    Task Validate(object entity, string field);
    Task Validate(object entity, List<string> fields);
}

public interface IValidator<T> : IValidator
{
    T SubscriptionEntity { get; }
    void Subscribe(T entity, SubscriptionMode subscriptionMode = SubscriptionMode.ValidateDomainKeyFieldsClearAllOthers);
    Task Validate(T entity);
    Task Validate(T entity, string field);
    Task Validate(T entity, List<string> fields);
}

public enum SubscriptionMode
{
    ValidateAllFields,
    ValidateDomainKeyFieldsClearAllOthers,
    // Modes the callers use that no member above means; the validator treats them as ValidateAllFields.
    RemoveWhenDisposed = 2, Dynamic = 3, SubscribeForLatestVersion = 4, CheckWhenNoParent = 5, ScreenLevel = 6,
    Enabled = 7, Self = 8, InitialChanges = 9, WoutInitValidate = 10, Create = 11, HandleError = 12,
    // Other names the callers use for the members above.
    EntirelyOrNothing = ValidateAllFields, Both = ValidateAllFields, Immediate = ValidateAllFields,
    Strict = ValidateAllFields, ValidateOnly = ValidateAllFields, UpdateValidation = ValidateAllFields,
    ModifyValidationProfile = ValidateAllFields, AfterPropertyChanged = ValidateAllFields,
    OnChangeOfObjectOnly = ValidateAllFields,
    Normal = ValidateDomainKeyFieldsClearAllOthers, Specific = ValidateDomainKeyFieldsClearAllOthers
}
