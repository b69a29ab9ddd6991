using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Norrorel.Framework.Validation;

/// <summary>
/// Validates entities of type T and writes the results into the entity's FieldErrors. Rules run in
/// the order they are registered. Errors can be copied to synced fields, and a change to one field
/// can trigger revalidation of others. The validator can also subscribe to one entity graph at a
/// time and revalidate it as properties change.
/// </summary>
public class Validator<T> : IValidator<T>
    where T : class, IHasFieldErrors
{
    #region fields
    /// <summary>
    /// Registration order matters: once a rule has produced an error for a field, later rules on
    /// that field are skipped.
    /// </summary>
    private readonly List<IValidationRule<T>> _rules = new();
    /// <summary>
    /// Maps a source field path to the target paths that receive the same error result as the
    /// source.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> _syncedFields = new();
    /// <summary>
    /// Maps a source field path to the target paths that are revalidated whenever the source is
    /// validated by path.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> _triggeredFields = new();
    /// <summary>
    /// Other domain types whose key-validation result is checked when this type's own key check
    /// reports no error.
    /// </summary>
    private readonly List<NorrorelDomainType> _syncedDomainTypes = new();
    /// <summary>
    /// Keyed by subscription path, with the root stored under an empty string. Each entry keeps the
    /// observed object and its handler so the handler can be detached later.
    /// </summary>
    private readonly Dictionary<string, Tuple<INotifyPropertyChanged, PropertyChangedEventHandler>> _subscriptions = new();
    #endregion

    #region construction
    public Validator(ICanExecuteApiFunction canExecuteApiFunction = null)
    {
        CanExecuteApiFunction = canExecuteApiFunction;
    }
    #endregion

    #region properties
    protected ICanExecuteApiFunction CanExecuteApiFunction { get; }
    #endregion

    #region IValidator
    #region adding rules
    public Validator<T> AddRule(Expression<Func<T, object?>> fieldPath, Func<T, bool> condition, TokenWithParameters token)
    {
        return AddRule(fieldPath.PropertyPath(), condition, token);
    }

    public Validator<T> AddRule(string fieldPath, Func<T, bool> condition, TokenWithParameters token)
    {
        return AddRule(new List<string> { fieldPath }, condition, token);
    }

    public Validator<T> AddRule(Expression<Func<T, object?>> fieldPath, Func<T, TokenWithParameters?> rule)
    {
        return AddRule(fieldPath.PropertyPath(), rule);
    }

    public Validator<T> AddRule(string fieldPath, Func<T, TokenWithParameters?> rule)
    {
        return AddRule(new List<string> { fieldPath }, rule);
    }

    public Validator<T> AddRule(Expression<Func<T, object?>> fieldPath, Func<T, Task<TokenWithParameters?>> rule)
    {
        return AddRule(fieldPath.PropertyPath(), rule);
    }

    public Validator<T> AddRule(string fieldPath, Func<T, Task<TokenWithParameters?>> rule)
    {
        return AddRule(new List<string> { fieldPath }, rule);
    }

    public Validator<T> AddRule(List<Expression<Func<T, object?>>> fieldPaths, Func<T, bool> condition, TokenWithParameters token)
    {
        var propertyPaths = new List<string>();
        foreach (var path in fieldPaths)
        {
            propertyPaths.Add(path.PropertyPath());
        }

        return AddRule(propertyPaths, condition, token);
    }

    public Validator<T> AddRule(List<string> fieldPaths, Func<T, bool> condition, TokenWithParameters token)
    {
        // The condition returns true for a valid value, which yields no error (null); false yields
        // the given token.
        return AddRule(fieldPaths, async x => await Task.FromResult(condition(x) ? null : token));
    }

    public Validator<T> AddRule(List<Expression<Func<T, object?>>> fieldPaths, Func<T, Task<TokenWithParameters?>> rule)
    {
        var propertyPaths = new List<string>();
        foreach (var path in fieldPaths)
        {
            propertyPaths.Add(path.PropertyPath());
        }

        return AddRule(propertyPaths, rule);
    }

    public Validator<T> AddRule(List<string> fieldPaths, Func<T, Task<TokenWithParameters?>> rule)
    {
        _rules.Add(new LambdaValidationRule<T>(fieldPaths, rule));

        // When a field has a foreign-object counterpart, its errors are also copied onto that
        // counterpart. For example, "Order.CustomerId" whose foreign object property is "Customer"
        // is synced to "Order.Customer".
        foreach (var fieldPath in fieldPaths)
        {
            var foreignObjectPropertyName = ValidatorHelper.GetForeignObjectPropertyName(ValidatorHelper.GetPropertyInfo<T>(fieldPath));
            if (foreignObjectPropertyName != null)
            {
                var pathWithoutProperty = GetPathWithoutProperty(fieldPath);
                // The dot is added only for nested paths, so a top-level field maps to the bare
                // property name.
                if (!string.IsNullOrWhiteSpace(pathWithoutProperty))
                {
                    pathWithoutProperty += ".";
                }

                AddSynchronization(fieldPath, pathWithoutProperty + foreignObjectPropertyName);
            }
        }

        return this;
    }

    public Validator<T> AddRule(List<Expression<Func<T, object?>>> fieldPaths, Func<T, TokenWithParameters?> rule)
    {
        var propertyPaths = new List<string>();
        foreach (var path in fieldPaths)
        {
            propertyPaths.Add(path.PropertyPath());
        }

        return AddRule(propertyPaths, rule);
    }

    public Validator<T> AddRule(List<string> fieldPaths, Func<T, TokenWithParameters?> rule)
    {
        return AddRule(fieldPaths, async x => await Task.FromResult(rule(x)));
    }

    #region required
    public Validator<T> AddRequiredRule(Expression<Func<T, object?>> fieldPath)
    {
        return AddRequiredRule(fieldPath.PropertyPath());
    }

    public Validator<T> AddRequiredRule(string fieldName)
    {
        var entityType = typeof(T);
        // The property is looked up once, at registration. fieldName must therefore be a direct
        // public property of T, or the rule fails when it runs.
        var property = entityType.GetProperty(fieldName);
        return AddRule(fieldName, x => ValidateRequiredField(x, property!));
    }
    #endregion
    #endregion

    #region removing rules
    public Validator<T> RemoveRules(Expression<Func<T, object?>> fieldPath)
    {
        return RemoveRules(fieldPath.PropertyPath());
    }

    public Validator<T> RemoveRules(string fieldName)
    {
        // Only rules bound to exactly this one field are removed. Rules that span several fields
        // stay registered, even if they include this field.
        var rulesToRemove = _rules.Where(x => x is LambdaValidationRule<T> lambdaRule && lambdaRule.FieldNames.Count == 1 && lambdaRule.FieldNames.Contains(fieldName)).ToList();
        foreach (var ruleToRemove in rulesToRemove)
        {
            _rules.Remove(ruleToRemove);
        }

        return this;
    }
    #endregion

    #region required validation
    /// <summary>
    /// Validates if a field has a required value.<br />
    /// A required value is:
    /// * A non-empty text for multi-language texts <br />
    /// * A non-null value that is not a blank string <br />
    /// * A value other than 0 for foreign keys <br />
    /// * A non-empty value for collection types
    /// </summary>
    protected TokenWithParameters? ValidateRequiredField(T entity, PropertyInfo property)
    {
        var propertyValue = property.GetValue(entity);
        // MultiLanguageText is checked first because an empty one is non-null and would otherwise
        // count as a value.
        if (propertyValue is MultiLanguageText multiLanguageText && multiLanguageText.IsEmpty())
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }
        if (propertyValue == null || (propertyValue is string stringValue && string.IsNullOrWhiteSpace(stringValue)))
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        // For foreign keys, 0 counts as "no reference" and is rejected like null.
        if (IsForeignKey(property) && object.Equals(propertyValue, 0))
        {
            // foreign key references with value 0 are not treated as valid values for required validation
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        // Collection properties are required to contain at least one element.
        if (IsCollectionType(property.PropertyType))
        {
            if (propertyValue == null || IsEmptyCollection(propertyValue))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
        }

        return null;
    }

    private bool IsForeignKey(PropertyInfo property)
    {
        if (property.GetAttribute<ForeignKeyIdAttribute>(false) != null
            || property.GetAttribute<ForeignKeyIdVariableTypeAttribute>(false) != null
            )
        {
            return true;
        }

        return false;
    }

    private static bool IsCollectionType(Type t)
    {
        // string implements IEnumerable but must be treated as a scalar value, not as a
        // collection.
        return t != typeof(string) && typeof(IEnumerable).IsAssignableFrom(t);
    }

    private static bool IsEmptyCollection(object collection)
    {
        // fast path for non-generic collections
        if (collection is ICollection nonGenericCollection)
        {
            return nonGenericCollection.Count == 0;
        }

        // fast path for generic collection types
        var countProperty = collection.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))?.GetProperty(nameof(ICollection<object>.Count));
        if (countProperty != null)
        {
            return (int)countProperty.GetValue(collection)! == 0;
        }

        // slow path for other collection types
        var enumerator = ((IEnumerable)collection).GetEnumerator();
        try
        {
            return !enumerator.MoveNext();
        }
        finally
        {
            (enumerator as IDisposable)?.Dispose();
        }
    }

    #region max-length
    public Validator<T> AddMaxLengthRule(Expression<Func<T, object?>> fieldPath, int maxLength)
    {
        return AddMaxLengthRule(fieldPath.PropertyPath(), maxLength);
    }

    public Validator<T> AddMaxLengthRule(string fieldName, int maxLength)
    {
        var entityType = typeof(T);
        var property = entityType.GetProperty(fieldName);
        return AddRule(fieldName,
                       x =>
                       {
                           var propertyValue = property!.GetValue(x);
                           if (propertyValue is MultiLanguageText multiLanguageText)
                           {
                               foreach (var localeValue in multiLanguageText)
                               {
                                   // Each locale is checked separately. A null text in a locale is
                                   // not a length violation.
                                   if (localeValue.Text != null && localeValue.Text.Length > maxLength)
                                   {
                                       return false;
                                   }
                               }
                           }
                           else if (propertyValue is string stringValue && stringValue.Length > maxLength)
                           {
                               return false;
                           }

                           return true;
                       }, new TokenWithParameters(NorrorelTranslateToken.MaxLengthExceeded));
    }
    #endregion

    #region invalid characters
    public Validator<T> AddInvalidCharactersRule(Expression<Func<T, object?>> fieldPath)
    {
        return AddInvalidCharactersRule(fieldPath.PropertyPath());
    }

    public Validator<T> AddInvalidCharactersRule(string fieldName)
    {
        var entityType = typeof(T);
        var property = entityType.GetProperty(fieldName);
        return AddRule(fieldName,
                       x => property!.GetValue(x) is not string stringValue || !stringValue.ContainsAny(Constants.InvalidCodeCharacters),
                       new TokenWithParameters(NorrorelTranslateToken.InvalidCharacters));
    }
    #endregion
    #endregion

    #region domain rules
    public Validator<T> AddDefaultRules(bool addDomainKeyRules = true)
    {
        var requiredProperties = typeof(T).GetPropertiesWithAttribute<RequiredFieldAttribute>();
        foreach (var requiredProperty in requiredProperties.Keys)
        {
            AddRequiredRule(requiredProperty);
        }

        var propertiesWithMaxLength = typeof(T).GetPropertiesWithAttribute<MaxLengthAttribute>();
        foreach (var propertyWithMaxLength in propertiesWithMaxLength)
        {
            // Only the first MaxLength attribute on a property is used.
            AddMaxLengthRule(propertyWithMaxLength.Key, propertyWithMaxLength.Value.First().MaxLength);
        }

        // Key rules apply only to IDomainObject types, and can be turned off by the caller.
        if (addDomainKeyRules && typeof(IDomainObject).IsAssignableFrom(typeof(T)))
        {
            AddDomainKeyRules();
        }

        return this;
    }

    public Validator<T> AddDomainKeyRules()
    {
        var domainType = NorrorelDomainType.GetByType<T>();
        if (domainType == null)
        {
            return this;
        }

        // DomainOnly types have no key check against the server.
        if (domainType.Category == NorrorelDomainCategory.DomainOnly)
        {
            return this;
        }

        // Key fields are ordered by their attribute Sequence, so the rule's field list follows the
        // key order.
        var domainKeyFields = typeof(T).GetPropertiesWithAttribute<DomainKeyFieldAttribute>()
                                       .OrderBy(x => x.Value.First().Sequence)
                                       .Select(x => x.Key)
                                       .ToList();
        if (!domainKeyFields.Any())
        {
            return this;
        }

        // These are the key fields that are both key fields and marked required. Their emptiness
        // suppresses the server call below.
        var requiredDomainKeyFields = typeof(T).GetProperties()
                                               .Where(x => x.GetAttribute<DomainKeyFieldAttribute>(false) != null)
                                               .Where(x => x.GetAttribute<RequiredFieldAttribute>(false) != null)
                                               .ToList();

        foreach (var domainKeyField in domainKeyFields)
        {
            // Each key field gets a character check. That check is registered before the
            // uniqueness rule, so a character error on a field stops the server check for it.
            AddInvalidCharactersRule(domainKeyField);
        }
        AddRule(domainKeyFields, async x =>
        {
            // skip domain key validation as long as a required domain key field is empty
            if (requiredDomainKeyFields.Any(field => ValidateRequiredField(x, field) != null))
            {
                return null;
            }

            // A new, empty T is sent only to carry the type of the request. The actual key travels
            // in the Json argument.
            var requestInstance = (IDomainObject)Activator.CreateInstance<T>();
            var targetResponse = await CanExecuteApiFunction.ExecuteFunction(NorrorelApiFunction.ValidateDomainKey, requestInstance, new FunctionArgument
            {
                TypedId = new NorrorelTypedId()
                {
                    DomainTypeName = domainType.Name,
                    Id = ((IHasId)x).Id
                },
                Json = JsonConvert.SerializeObject(new NorrorelDomainKey(x))
            });
            // A null Json means the key was accepted for this type. Only then are the synced
            // domain types asked, in the order they were added.
            if (targetResponse.Result.Json == null)
            {
                foreach (var syncedDomainType in _syncedDomainTypes)
                {
                    var sourceResponse = await CanExecuteApiFunction.ExecuteFunction(NorrorelApiFunction.ValidateDomainKey, requestInstance, new FunctionArgument
                    {
                        TypedId = new NorrorelTypedId()
                        {
                            DomainTypeName = syncedDomainType.Name,
                            Id = ((IHasId)x).Id
                        },
                        Json = JsonConvert.SerializeObject(new NorrorelDomainKey(x))
                });
                    // The first synced type that reports an error supplies the result for this
                    // entity.
                    if (sourceResponse.Result.Json != null)
                    {
                        return JsonConvert.DeserializeObject<TokenWithParameters>(sourceResponse.Result.Json);
                    }
                }

                return null;
            }

            return JsonConvert.DeserializeObject<TokenWithParameters>(targetResponse.Result.Json);
        });

        return this;
    }
    #endregion

    #region synchronization / triggers
    public Validator<T> AddSynchronization(Expression<Func<T, object?>> sourceFieldPath, Expression<Func<T, object?>> targetFieldPath)
    {
        return AddSynchronization(sourceFieldPath.PropertyPath(), targetFieldPath.PropertyPath());
    }

    /// <summary>
    /// Adds a rule to synchronize the results of field validation rules from <paramref name="sourceFieldPath"/> to <paramref name="targetFieldPath"/>.<br />
    /// Once validation for <paramref name="sourceFieldPath"/> passed, the target's field error is removed or once validation for <paramref name="sourceFieldPath"/> produced an error, the target's field error is set to the same error.
    /// When synchronizing different domain types, use <see cref="AddSynchronization(NorrorelDomainType)"/> instead.
    /// </summary>
    /// <param name="sourceFieldPath">Path to the source field.</param>
    /// <param name="targetFieldPath">Path to the target field.</param>
    /// <returns>Instance of the validator for fluent code.</returns>
    public Validator<T> AddSynchronization(string sourceFieldPath, string targetFieldPath)
    {
        if (!_syncedFields.TryGetValue(sourceFieldPath, out var fieldsQueuedForSynchronization))
        {
            fieldsQueuedForSynchronization = new HashSet<string>();
            _syncedFields.Add(sourceFieldPath, fieldsQueuedForSynchronization);
        }

        fieldsQueuedForSynchronization.Add(targetFieldPath);

        return this;
    }

    /// <summary>
    /// Adds a rule to synchronize the results of domain key validation rules from the given <see cref="NorrorelDomainType"/> to the current.<br />
    /// Once domain key validation for <paramref name="domainType"/> passed, the target's field error is removed or once domain key validation for <paramref name="domainType"/> produced an error, the target's field error is set to the same error.
    /// When synchronizing the same domain types, use <see cref="AddSynchronization(string,string)"/> instead.
    /// </summary>
    /// <param name="domainType">Domain type of which results to take. <see cref="IValidator{T}.AddDomainKeyRules"/> must have been called on the validator of the other type.</param>
    /// <returns>Instance of the validator for fluent code.</returns>
    public Validator<T> AddSynchronization(NorrorelDomainType domainType)
    {
        _syncedDomainTypes.Add(domainType);

        return this;
    }

    public Validator<T> AddSynchronizationForVisualFields()
    {
        foreach (var originalProperty in typeof(T).GetProperties())
        {
            // Visual* properties are skipped as sources, so only pairs like Name → VisualName are
            // synced, never VisualName → VisualVisualName.
            if (originalProperty.Name.StartsWith("Visual"))
            {
                continue;
            }

            var visualProperty = typeof(T).GetProperty("Visual" + originalProperty.Name);
            if (visualProperty == null)
            {
                continue;
            }

            AddSynchronization(originalProperty.Name, visualProperty.Name);
        }

        return this;
    }

    public Validator<T> AddTrigger(Expression<Func<T, object?>> sourceFieldPath, Expression<Func<T, object?>> targetFieldPath)
    {
        return AddTrigger(sourceFieldPath.PropertyPath(), targetFieldPath.PropertyPath());
    }

    /// <summary>
    /// Adds a rule to trigger a revalidation of the rules of a target field when a source field changes.
    /// This also happens when no rule for the source field exists and the result is that the source field has no error and consequently the target field has no error either.
    /// </summary>
    /// <param name="sourceFieldPath">field name or expression accessor to which are the triggering field</param>
    /// <param name="targetFieldPath">field name or expression accessor of which the validation must be repeated once the source field has changed</param>
    /// <returns>instance of the validator for fluent code</returns>
    public Validator<T> AddTrigger(string sourceFieldPath, string targetFieldPath)
    {
        // Triggers are followed one level only: a field added by a trigger does not in turn add
        // its own triggered fields.
        if (!_triggeredFields.TryGetValue(sourceFieldPath, out var triggeredFields))
        {
            triggeredFields = new HashSet<string>();
            _triggeredFields.Add(sourceFieldPath, triggeredFields);
        }

        triggeredFields.Add(targetFieldPath);
        return this;
    }
    #endregion

    #endregion

    #region IValidator<T>
    private string GetPathWithoutProperty(string propertyPath)
    {
        var lastDotIndex = propertyPath.LastIndexOf('.');
        return lastDotIndex == -1 ? string.Empty : propertyPath.Substring(0, lastDotIndex);
    }

    private string GetFieldTokenName(string fieldName)
    {
        // attempt to find attribute to the property
        // in case of complex path like "Lines[0]" attribute not found, just use provided name
        var property = ValidatorHelper.GetPropertyInfo<T>(fieldName);
        return property?.GetCustomAttribute<FieldTokenAttribute>()?.FieldToken.Name ?? fieldName;
    }

    /// <summary>
    /// Override to inject code before validation should run.
    /// </summary>
    /// <param name="entity">The entity to be validated.</param>
    protected virtual Task OnBeforeValidate(T entity)
    {
        return Task.CompletedTask;
    }

    public Task Validate(object entity)
    {
        return Validate((T)entity);
    }

    public async Task Validate(T entity)
    {
        await OnBeforeValidate(entity);

        // Notifications stay off while all errors are cleared and rebuilt. Listeners then see a
        // single update when notifications are re-enabled at the end.
        entity.FieldErrors.DisableNotification();
        entity.FieldErrors.Clear();

        foreach (var rule in _rules)
        {
            // The check uses errors set earlier in this run, because FieldErrors was just cleared.
            // A multi-field rule is skipped if any of its fields already failed.
            if (rule.FieldNames.Any(x => entity.FieldErrors.GetError(x) != null))
            {
                // don't validate rules on fields that already have errors, because:
                // - make clear, that these errors are couse of those fields first
                // - save ressources, because they're cant be resolved anyway until fields issue is fixed
                continue;
            }

            var ruleResult = await rule.Validate(entity, CanExecuteApiFunction);
            if (ruleResult != null)
            {
                var fields = new HashSet<string>(rule.FieldNames);

                // An error is still recorded on the rule's other fields. Only CustomerId, when it
                // holds -1, is left without the error.
                if (fields.Contains(nameof(IHasCustomerId.CustomerId)) && entity is IHasCustomerId customerEntity && customerEntity.CustomerId == -1)
                {
                    // context-specific rule:
                    // not existing customers will have CustomerId -1 (does not work with customer number checks)
                    fields.Remove(nameof(IHasCustomerId.CustomerId));
                }

                foreach (var field in fields)
                {
                    AddError(entity, field, ruleResult);
                }
            }
        }

        // Errors are synced only after all rules have run, so each target receives the source's
        // final error. The synced errors are copied from the sources, not from other targets.
        foreach (var parentFieldAndSynchedFields in _syncedFields)
        {
            var fieldError = entity.FieldErrors.GetError(parentFieldAndSynchedFields.Key);
            if (fieldError != null)
            {
                foreach (var synchedField in parentFieldAndSynchedFields.Value)
                {
                    AddError(entity, synchedField, fieldError);
                }
            }
        }

        entity.FieldErrors.EnableNotification(true);
        // A null field path in the event means the whole entity was validated.
        EntityValidated?.Invoke(this, entity, null);
    }

    public Task Validate<TEntity>(object entity, Expression<Func<TEntity, object?>> forField)
    {
        return Validate((T)entity, forField.PropertyPath());
    }

    public Task Validate(object entity, string fieldPath)
    {
        return Validate((T)entity, fieldPath);
    }

    public Task Validate(T entity, string fieldPath)
    {
        return Validate(entity, new List<string> { fieldPath });
    }

    public Task Validate(object entity, List<string> fieldPaths)
    {
        return Validate((T)entity, fieldPaths);
    }

    /// <summary>
    /// Validates only rules associated with the given fields.
    /// </summary>
    /// <param name="entity">The entity to be validated.</param>
    /// <param name="fieldPaths">Paths of the fields whose rules are validated.</param>
    public async Task Validate(T entity, List<string> fieldPaths)
    {
        // A null path would throw later inside StartsWith; the check rejects it up front.
        if (fieldPaths.Any(x => x == null))
        {
            throw new ArgumentNullException(nameof(fieldPaths));
        }

        await OnBeforeValidate(entity);

        var fieldsToValidate = new HashSet<string>(fieldPaths);
        foreach (var fieldPath in fieldPaths)
        {
            // The trailing dot keeps "Address" from matching "AddressLine" while it still includes
            // "Address.Street".
            var childProperties = _rules.SelectMany(x => x.FieldNames).Distinct().Where(x => x.StartsWith(fieldPath + "."));
            fieldsToValidate.AddRange(childProperties);
        }

        // Iteration runs over a snapshot, because triggered fields are added to the same set.
        foreach (var fieldToValidate in fieldsToValidate.ToList())
        {
            if (_triggeredFields.TryGetValue(fieldToValidate, out var triggeredFields))
            {
                // if fields are triggered, add those to the list of fields to validate
                fieldsToValidate.AddRange(triggeredFields);
            }
        }

        var fieldErrorChanges = new Dictionary<string, TokenWithParameters?>();
        foreach (var rule in _rules)
        {
            // A rule runs if any one of its fields is requested. Its result is then applied to all
            // of its fields, including ones that were not requested.
            if (rule.FieldNames.Any(fieldsToValidate.Contains))
            {
                var validationResult = await rule.Validate(entity, CanExecuteApiFunction);
                foreach (var fieldName in rule.FieldNames)
                {
                    // The first error for a field wins. A null (passed) result can still be
                    // replaced by a later rule's error.
                    if (!fieldErrorChanges.TryGetValue(fieldName, out _) || fieldErrorChanges[fieldName] == null)
                    {
                        // set the result of the rule for all of its field names which have no error recorded yet
                        fieldErrorChanges[fieldName] = validationResult;

                        // notice synchronized field names in the error changes
                        if (_syncedFields.TryGetValue(fieldName, out var synchedFieldNames))
                        {
                            foreach (var synchedFieldName in synchedFieldNames)
                            {
                                // Synced targets take the latest result without the first-error
                                // check, so a later rule on another source can overwrite them.
                                fieldErrorChanges[synchedFieldName] = validationResult;
                            }
                        }

                        // field name has an error now -> no need to validate it with further rules
                        if (validationResult != null)
                        {
                            // Removing the field lets the loop stop early once every requested
                            // field has an error.
                            fieldsToValidate.Remove(fieldName);
                        }
                    }
                }

                if (!fieldsToValidate.Any())
                {
                    break;
                }
            }
        }

        // Only fields touched by a rule in this pass are changed. Errors on all other fields are
        // left as they were.
        foreach (var fieldErrorChange in fieldErrorChanges)
        {
            if (fieldErrorChange.Value == null)
            {
                entity.FieldErrors.RemoveError(fieldErrorChange.Key);
            }
            else
            {
                AddError(entity, fieldErrorChange.Key, fieldErrorChange.Value);
            }
        }

        // The event fires once per requested path, not for child or triggered paths.
        foreach (var fieldName in fieldPaths)
        {
            EntityValidated?.Invoke(this, entity, fieldName);
        }
    }

    private void AddError(T entity, string fieldName, TokenWithParameters error)
    {
        var tokenName = GetFieldTokenName(fieldName);
        entity.FieldErrors.AddError(fieldName, tokenName, error);
    }

    public delegate void EntityValidatedEventHandler(object sender, T entity, string? fieldPath);
    public event EntityValidatedEventHandler? EntityValidated;

    #region subscription
    #region properties
    public T? SubscriptionEntity { get; private set; }
    #endregion

    #region public methods
    /// <summary>
    /// Enables validation of the entity when it or its sub-objects recursively are changed.
    /// </summary>
    /// <param name="entity">Object to be subscribed and validated.</param>
    /// <param name="subscriptionMode">Defines which fields are validated on change.</param>
    public void Subscribe(object entity, SubscriptionMode subscriptionMode = SubscriptionMode.ValidateDomainKeyFieldsClearAllOthers) => Subscribe((T)entity, subscriptionMode);

    /// <summary>
    /// Enables validation of the entity when it or its sub-objects recursively are changed.
    /// </summary>
    /// <param name="entity">Object to be subscribed and validated.</param>
    /// <param name="subscriptionMode">Defines which fields are validated on change.</param>
    public void Subscribe(T entity, SubscriptionMode subscriptionMode = SubscriptionMode.ValidateDomainKeyFieldsClearAllOthers)
    {
        // Only one entity graph is observed at a time. Any earlier subscription is detached first.
        Unsubscribe();

        SubscribeRecursive(entity, (INotifyPropertyChanged)entity, string.Empty, subscriptionMode);
        // This is assigned after the recursion, because Unsubscribe resets it to default.
        SubscriptionEntity = entity;
    }

    /// <summary>
    /// Disables the validation of the entity and its sub-objects upon change.
    /// </summary>
    public void Unsubscribe()
    {
        Unsubscribe(string.Empty);
        SubscriptionEntity = default;
    }
    #endregion

    #region private methods
    private void Unsubscribe(string propertyPath)
    {
        // The subscription at the given path and all subscriptions nested below it are detached.
        // The empty path matches all of them.
        foreach (var subscriptionItem in _subscriptions.Where(x => string.IsNullOrEmpty(propertyPath) || x.Key == propertyPath || x.Key.StartsWith(propertyPath + ".")).ToList())
        {
            subscriptionItem.Value.Item1.PropertyChanged -= subscriptionItem.Value.Item2;
            _subscriptions.Remove(subscriptionItem.Key);
        }
    }

    private void SubscribeRecursive(T rootEntity, INotifyPropertyChanged subscriptionEntity, string subscriptionPath, SubscriptionMode subscriptionMode)
    {
        // The handler captures the path at which the object sits. Nested changes are therefore
        // reported with their full path from the root entity.
        PropertyChangedEventHandler handler = async (sender, args) =>
        {
            var propertyPath = JoinPropertyPath(subscriptionPath, args.PropertyName);

            // The bare property name is compared with T's key fields. In this mode, any other
            // change only clears the stale error at that path and validates nothing.
            if (subscriptionMode == SubscriptionMode.ValidateDomainKeyFieldsClearAllOthers
                && !typeof(T).GetPropertiesWithAttribute<DomainKeyFieldAttribute>().Select(x => x.Key).Contains(args.PropertyName))
            {
                rootEntity.FieldErrors.RemoveError(propertyPath);
            }
            else
            {
                // make sure the current property and only the current property
                // as well as all properties dependent on that one are validated on
                // every propery change of a sub-entity
                await Validate(rootEntity, propertyPath);
            }
            var propertyInfo = sender.GetType().GetProperty(args.PropertyName);
            // When an observable child object is replaced, the handlers on the old subtree are
            // removed and the new object is subscribed under the same path.
            if (propertyInfo != null && IsObservable(propertyInfo))
            {
                // unregister on changes of all child entity properties to avoid registering them twice
                Unsubscribe(propertyPath);
                var newValue = propertyInfo.GetValue(sender);
                if (newValue != null)
                {
                    SubscribeRecursive(rootEntity, (INotifyPropertyChanged)newValue, propertyPath, subscriptionMode);
                }
            }
        };
        subscriptionEntity.PropertyChanged += handler;
        // Dictionary.Add throws for a path that is already present, so a path has to be
        // unsubscribed before it is subscribed again.
        _subscriptions.Add(subscriptionPath, Tuple.Create(subscriptionEntity, handler));

        // Observable children are subscribed depth-first at subscription time, so existing nested
        // objects are covered without any change having occurred.
        var observableProperties = subscriptionEntity.GetType().GetProperties().Where(IsObservable);
        foreach (var observableProperty in observableProperties)
        {
            var observableChildEntity = observableProperty.GetValue(subscriptionEntity);
            if (observableChildEntity != null)
            {
                SubscribeRecursive(rootEntity, (INotifyPropertyChanged)observableChildEntity, JoinPropertyPath(subscriptionPath, observableProperty.Name), subscriptionMode);
            }
        }
    }

    private string JoinPropertyPath(string subscriptionPath, string propertyName)
    {
        // At the root the path is empty, so no leading dot is produced. For example, "" + "Name"
        // gives "Name", and "Address" + "Street" gives "Address.Street".
        return (string.IsNullOrWhiteSpace(subscriptionPath) ? subscriptionPath : subscriptionPath + ".") + propertyName;
    }

    private bool IsObservable(PropertyInfo propertyInfo)
    {
        // Collections that raise change notifications, JsonIgnore properties and FieldErrors
        // itself are not walked. Subscribing to FieldErrors would re-trigger validation on every
        // error change.
        return typeof(INotifyPropertyChanged).IsAssignableFrom(propertyInfo.PropertyType)
               && !typeof(INotifyCollectionChanged).IsAssignableFrom(propertyInfo.PropertyType)
               && propertyInfo.GetCustomAttribute<JsonIgnoreAttribute>() == null
               // FieldErrors is not subscribed
               && propertyInfo.Name != nameof(IHasFieldErrors.FieldErrors);
    }
    #endregion
    #endregion
    #endregion

    #region disposal
    public void Dispose()
    {
        Unsubscribe();
        // Event subscribers are dropped so the validator no longer holds references to them.
        EntityValidated = default;
    }
    #endregion
}
