/*
 * Base for shared functions. A subclass implements Execute and works on Entity, which the caller
 * sets before calling Execute; through the non-generic interface, the value is cast to T. Init
 * stores the business services that every protected Execute helper forwards to, so Init must run
 * before any of them is used. The foreign key and enum setters turn a property lambda into a path,
 * look the field up in the meta model, check that it is the right kind of field and may be
 * changed, and only then write the value onto the object.
 */
using System;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.SharedFunctions
{
    public abstract class SharedFunctionExecutor<T> : ISharedFunctionExecutor<T>
    {
        /// <summary>
        /// The null! only silences the nullable warning. Until Init runs, any helper that uses this
        /// field dereferences null.
        /// </summary>
        private ISharedBusinessServices _businessServices = null!;

        public abstract Task<FunctionResponse> Execute(FunctionArgument? args);

        public T Entity { get; set; } = default!;

        /// <summary>
        /// Lets factory code set the entity without knowing T. A value that is not a T throws
        /// InvalidCastException on the cast.
        /// </summary>
        object ISharedFunctionExecutor.Entity
        {
            get => Entity;
            set => Entity = (T)value;
        }

        #region Virtual methods

        public virtual void Init(ISharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// A false condition throws a NorrorelException with the SharedFunction code. A null
        /// message becomes an empty string.
        /// </summary>
        protected void RequireCondition(bool condition, string? message = null)
        {
            if (!condition)
            {
                throw new NorrorelException(NorrorelExceptionCode.SharedFunction, message ?? "");
            }
        }

        /// <summary>
        /// Executes the function
        /// </summary>
        /// <param testName="function">The function</param>
        /// <param testName="entity">The entity</param>
        /// <param testName="functionargument">The parameter</param>
        /// <returns>Function response</returns>
        protected async Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction function, object? entity, FunctionArgument? functionargument = null)
        {
            // The entity is cast to IDomainObject. A null entity passes through as null, and an
            // object that doesn't implement the interface throws InvalidCastException. A null
            // argument is replaced by a new FunctionArgument, so the callee always gets one.
            return await _businessServices.ExecuteFunction(function, (IDomainObject)entity!, functionargument ?? new FunctionArgument());
        }

        protected Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction function, FunctionArgument? functionargument = null)
        {
            // Uses the current Entity, so Entity must be set before a subclass calls this.
            return ExecuteFunction(function, Entity, functionargument);
        }

        protected async Task<FunctionResponse> ExecuteSharedFunction(NorrorelSharedFunction function, object entity, FunctionArgument? functionargument = null)
        {
            // Same casting and argument defaulting as ExecuteFunction, but it goes through the
            // services' ExecuteSharedFunction.
            return await _businessServices.ExecuteSharedFunction(function, (IDomainObject)entity!, functionargument ?? new FunctionArgument());
        }

        protected Task<FunctionResponse> ExecuteSharedFunction(NorrorelSharedFunction function, FunctionArgument? functionargument = null)
        {
            return ExecuteSharedFunction(function, Entity, functionargument);
        }

        protected Task<Guid> ExecuteQueuedFunction(NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            return _businessServices.ExecuteQueuedFunction(domainType, entityId, workingCopyId, apiFunction, functionArgument);
        }

        protected Task<Guid> ExecuteQueuedFunction(Guid jobId, NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            return _businessServices.ExecuteQueuedFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);
        }

        /// <summary>
        /// The int and int? overloads let both plain and nullable key properties be chosen by
        /// lambda. Both reduce to a property path string. A null expression passes a null name on
        /// to the string overload.
        /// </summary>
        public Task<FunctionResponse> SetForeignKey(Expression<Func<T, int>> foreignKeyIdProperty, int? foreignKeyId)
        {
            var foreignKeyIdPropertyName = foreignKeyIdProperty?.PropertyPath();
            return SetForeignKey(foreignKeyIdPropertyName, foreignKeyId);
        }

        public Task<FunctionResponse> SetForeignKey(Expression<Func<T, int?>> foreignKeyIdProperty, int? foreignKeyId)
        {
            var foreignKeyIdPropertyName = foreignKeyIdProperty?.PropertyPath();
            return SetForeignKey(foreignKeyIdPropertyName, foreignKeyId);
        }

        /// <summary>
        /// Checks run in this order: field exists, field is a foreign key, entity may be changed,
        /// and for a variable-type key, a valid domain type name. Only then is the value written.
        /// </summary>
        public Task<FunctionResponse> SetForeignKey(string foreignKeyIdPropertyName, int? foreignKeyId)
        {
            var entityType = Entity!.GetType();
            var metaModelFieldInfo = NorrorelMetaModel.GetClassInfo(entityType)?.GetFieldInfo(foreignKeyIdPropertyName);

            Ensure.NotNull(metaModelFieldInfo, $"Couldn't find property '{entityType.Name}.{foreignKeyIdPropertyName}'");
            // Only the ForeignKeyId and ForeignKeyIdVariableType field kinds pass the condition
            // below.
            var isNullableValue = metaModelFieldInfo.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId;
            var isVariableType = metaModelFieldInfo.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType;
            RequireCondition(isNullableValue || isVariableType, $"Tried to set foreignkey for '{entityType}.{foreignKeyIdPropertyName}' but couldn't find ForeignKeyInfo in de MetaModel  !");

            // An existing entity may change the key only if the field is not read-only for
            // existing entities. A new entity may always set it.
            RequireCondition(((IDomainObject)Entity!).IsNew || !metaModelFieldInfo.IsReadOnlyForExistingEntity, $"Tried to set foreignkey for '{entityType}.{foreignKeyIdPropertyName}' which is not a new entity");
            // Null and 0 both skip the domain type check. For example, a foreignKeyId of 0 is
            // written as 0, not converted to null.
            if (foreignKeyId != null && foreignKeyId.Value != 0)
            {
                var norrorelDomainType = NorrorelDomainType.GetByType(metaModelFieldInfo.ForeignObjectType);

                if (isVariableType)
                {
                    // For a variable-type key, the property named by ForeignTypeNamePropertyName
                    // must hold a string that names a known domain type. A non-string value
                    // becomes null through "as" and fails the check.
                    Ensure.NotNull(NorrorelDomainType.GetByName(Entity.GetPropertyValue(metaModelFieldInfo.ForeignTypeNamePropertyName!) as string), $"Not a valid domaintype for {metaModelFieldInfo.ClassName}.{metaModelFieldInfo.ForeignTypeNamePropertyName}");
                }
            }

            // Written only after every check has passed, so a failed check leaves the entity
            // unchanged.
            Entity.SetPropertyValue(foreignKeyIdPropertyName, foreignKeyId);

            return FunctionResponse.OkTask();
        }

        /// <summary>
        /// These four typed overloads let BlobValue and BlobObject key properties be chosen by
        /// lambda. All of them end in SetBlobForeignKey.
        /// </summary>
        public Task<FunctionResponse> SetBlobValueForeignKey<TBlobValue>(TBlobValue entity, Expression<Func<TBlobValue, int>> foreignKeyIdProperty, int? foreignKeyId) where TBlobValue : BlobValue
        {
            var foreignKeyIdPropertyName = foreignKeyIdProperty?.PropertyPath();
            return SetBlobForeignKey(entity, foreignKeyIdPropertyName, foreignKeyId);
        }

        public Task<FunctionResponse> SetBlobValueForeignKey<TBlobValue>(TBlobValue entity, Expression<Func<TBlobValue, int?>> foreignKeyIdProperty, int? foreignKeyId) where TBlobValue : BlobValue
        {
            var foreignKeyIdPropertyName = foreignKeyIdProperty?.PropertyPath();
            return SetBlobForeignKey(entity, foreignKeyIdPropertyName, foreignKeyId);
        }

        public Task<FunctionResponse> SetBlobObjectForeignKey<TBlobObject>(TBlobObject entity, Expression<Func<TBlobObject, int>> foreignKeyIdProperty, int? foreignKeyId) where TBlobObject : BlobObject
        {
            var foreignKeyIdPropertyName = foreignKeyIdProperty?.PropertyPath();
            return SetBlobForeignKey(entity, foreignKeyIdPropertyName, foreignKeyId);
        }

        public Task<FunctionResponse> SetBlobObjectForeignKey<TBlobObject>(TBlobObject entity, Expression<Func<TBlobObject, int?>> foreignKeyIdProperty, int? foreignKeyId) where TBlobObject : BlobObject
        {
            var foreignKeyIdPropertyName = foreignKeyIdProperty?.PropertyPath();
            return SetBlobForeignKey(entity, foreignKeyIdPropertyName, foreignKeyId);
        }

        /// <summary>
        /// Same checks as SetForeignKey, but on the given blob object instead of Entity, and
        /// without the new-entity or read-only check.
        /// </summary>
        public Task<FunctionResponse> SetBlobForeignKey(object blobvalue, string? foreignKeyIdPropertyName, int? foreignKeyId)
        {
            Ensure.NotNull(blobvalue, "blobvalue cannot be null when setting foreign key");
            var blobType = blobvalue.GetType();
            var metaModelFieldInfo = NorrorelMetaModel.GetClassInfo(blobType)?.GetFieldInfo(foreignKeyIdPropertyName!);

            Ensure.NotNull(metaModelFieldInfo, $"Couldn't find property '{blobType.Name}.{foreignKeyIdPropertyName}'");
            var isNullableValue = metaModelFieldInfo.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId;
            var isVariableType = metaModelFieldInfo.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType;
            RequireCondition(isNullableValue || isVariableType, $"Tried to set foreignkey for '{blobType}.{foreignKeyIdPropertyName}' but couldn't find ForeignKeyInfo in de MetaModel  !");

            // As in SetForeignKey, null and 0 skip the variable-type domain check.
            if (foreignKeyId != null && foreignKeyId.Value != 0)
            {
                var norrorelDomainType = NorrorelDomainType.GetByType(metaModelFieldInfo.ForeignObjectType);

                if (isVariableType)
                {
                    Ensure.NotNull(NorrorelDomainType.GetByName(blobvalue.GetPropertyValue(metaModelFieldInfo.ForeignTypeNamePropertyName!) as string), $"Not a valid domaintype for {metaModelFieldInfo.ClassName}.{metaModelFieldInfo.ForeignTypeNamePropertyName}");
                }
            }

            // The name is passed with null! here, so a null name from a null expression reaches
            // the metadata lookup and the setter as null.
            blobvalue.SetPropertyValue(foreignKeyIdPropertyName!, foreignKeyId);

            return FunctionResponse.OkTask();
        }

        /// <summary>
        /// Stores the enum's Name string in the selected property. A null value writes null.
        /// </summary>
        public FunctionResponse SetEnum(Expression<Func<T, string?>> enumNameProperty, NorrorelEnum? value)
        {
            var enumNamePropertyName = enumNameProperty?.PropertyPath();
            return SetEnum(enumNamePropertyName!, value);
        }

        private FunctionResponse SetEnum(string enumNamePropertyName, NorrorelEnum? value)
        {
            var entityType = Entity!.GetType();
            var metaModelFieldInfo = NorrorelMetaModel.GetClassInfo(entityType)?.GetFieldInfo(enumNamePropertyName);

            Ensure.NotNull(metaModelFieldInfo, $"Couldn't find property '{entityType.Name}.{enumNamePropertyName}'");

            // The same edit rule as the foreign keys: an existing entity can change the enum only
            // if the field is not read-only for existing entities.
            RequireCondition(((IDomainObject)Entity!).IsNew || !metaModelFieldInfo.IsReadOnlyForExistingEntity, $"Tried to set Enum for '{entityType}.{enumNamePropertyName}' which is not a new entity");

            Entity.SetPropertyValue(enumNamePropertyName, value?.Name);

            return FunctionResponse.Ok();
        }

        #endregion
    }
}
