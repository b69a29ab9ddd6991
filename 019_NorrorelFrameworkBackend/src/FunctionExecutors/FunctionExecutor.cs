/*
 * Base class for server-side API function executors. A subclass implements Execute, and this base
 * supplies backend services, security checks, repositories, entity processors, progress reporting,
 * and metadata-checked setters for foreign-key and enum fields. Init must run before any member
 * that reads BackendServices, because every service property and helper goes through it. Entity is
 * assigned from outside and is the object the executor acts on. The setters validate the target
 * field against NorrorelMetaModel and check permissions before they write the value by property
 * name, while nested API or shared function calls are forwarded to BackendServices.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.EntityProcessors;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Backend.ServerCache;
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.FunctionExecutors
{
	
	/// <summary>
	/// T is the domain interface the executor works on. Wherever the base needs domain-object
	/// behaviour it casts Entity through object to IDomainObject, so the runtime Entity must
	/// implement IDomainObject.
	/// </summary>
	public abstract class FunctionExecutor<T> : IFunctionExecutor<T>, ICanExecuteApiFunction
    {
        /// <summary>
        /// Created in Init and null until then. While it is null, the progress helpers below do
        /// nothing and report true.
        /// </summary>
        protected Backend.Common.ProgressNotifier _notifier;

        /// <summary>
        /// Cache for ExecutesApiFunction, filled on the first read.
        /// </summary>
        private NorrorelApiFunction _executesApiFunction = null;

        public abstract Task<FunctionResponse> Execute(FunctionArgument args);
        /// <summary>
        /// Assigned only by Init. The properties below dereference it, so reading any of them
        /// before Init throws NullReferenceException.
        /// </summary>
        protected IBackendServices BackendServices { get; private set; }
        protected Security.ISecurityManager SecurityManager { get => BackendServices.SecurityManager; }
        protected IDomainObjectServerCache DomainObjectServerCache { get => BackendServices.DomainObjectServerCache; }
        protected IListObjectServerCache ListObjectServerCache { get => BackendServices.ListObjectServerCache; }
        protected INorrorelServerContext ServerContext { get => BackendServices.ServerContext; }
        /// <summary>
        /// Read through ServerContext on every access rather than stored, so it always reflects the
        /// current session.
        /// </summary>
        protected Security.IPermissionSet Permissions { get => ServerContext.Session.PermissionSet; }

        /// <summary>
        /// Uses the runtime type of Entity rather than T, so an instance of a subclass resolves to
        /// its own domain type. Entity must already be set.
        /// </summary>
        protected NorrorelDomainType DomainType { get => NorrorelDomainType.GetByType(Entity.GetType()); }
        /// <summary>
        /// Read lazily from the ExecutesFunctionAttribute on the concrete executor class. If that
        /// attribute is absent, GetCustomAttribute returns null and this property throws.
        /// </summary>
        protected NorrorelApiFunction ExecutesApiFunction { get => _executesApiFunction ??= GetType().GetCustomAttribute<ExecutesFunctionAttribute>().Function; }
        public T Entity { get; set; }
        /// <summary>
        /// Non-generic view of Entity for callers holding IFunctionExecutor. The double cast
        /// through object lets T be an interface with no static relation to IDomainObject, and
        /// assigning a value that is not a T throws InvalidCastException.
        /// </summary>
        IDomainObject IFunctionExecutor.Entity { get => (IDomainObject)(object)Entity; set => Entity = (T)(object)value; }

        /// <summary>
        /// Must be called before Execute. It stores the services and creates a progress notifier
        /// bound to them.
        /// </summary>
        public void Init(IBackendServices backendServices)
        {
            BackendServices = backendServices;
            _notifier = new Backend.Common.ProgressNotifier(backendServices);
        }

        /// <summary>
        /// Runs another API function on the given entity through BackendServices. The overload
        /// below uses the current Entity.
        /// </summary>
        protected Task<FunctionResponse> ExecuteFunction<TDomain>(NorrorelApiFunction apiFunction, TDomain entity, FunctionArgument functionArgument = null) => BackendServices.ExecuteFunction(apiFunction, (IDomainObject)(object)entity, functionArgument);
        protected Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, FunctionArgument functionArgument = null) => ExecuteFunction(apiFunction, Entity, functionArgument);
        /// <summary>
        /// Explicit interface implementation that forwards to the same BackendServices path as the
        /// protected overloads.
        /// </summary>
        Task<FunctionResponse> ICanExecuteApiFunction.ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument, Framework.Notifications.Interfaces.IProgressNotificationHandler progressHandler) => ExecuteFunction(apiFunction, domainObject, functionArgument);


        /// <summary>
        /// Shared functions take a plain object, so no IDomainObject cast is needed here. The
        /// overload below passes the current Entity.
        /// </summary>
        protected Task<FunctionResponse> ExecuteSharedFunction(NorrorelSharedFunction sharedFunction, object entity, FunctionArgument functionArgument = null) => BackendServices.ExecuteSharedFunction(sharedFunction, entity, functionArgument);
        protected Task<FunctionResponse> ExecuteSharedFunction(NorrorelSharedFunction sharedFunction, FunctionArgument functionargument = null) => ExecuteSharedFunction(sharedFunction, Entity, functionargument);


        /// <summary>
        /// Guard used by subclasses. A false condition throws NorrorelException with code
        /// ApiFunction, and the message is an empty string when none is given.
        /// </summary>
        protected void RequireCondition(bool condition, string message = null)
        {
            if (!condition)
                throw new NorrorelException(NorrorelExceptionCode.ApiFunction, message ?? "");
        }

        /// <summary>
        /// Checks a permission by domain type and id, defaulting to Update. The overloads differ
        /// only in how the type is supplied.
        /// </summary>
        protected async Task RequireEntityPermission<TDomain>(int entityId, EntityPermission requiredPermission = EntityPermission.Update) 			where TDomain: IDomainObject
        {
            await BackendServices.SecurityManager.RequireEntityPermission(typeof(TDomain), entityId, requiredPermission);
        }

        protected async Task RequireEntityPermission(Type entitytype, int entityId, EntityPermission requiredPermission = EntityPermission.Update)
		{
            await BackendServices.SecurityManager.RequireEntityPermission(entitytype, entityId, requiredPermission);
        }

        
        /// <summary>
        /// Checks the permission against an already loaded entity. checkFeature is passed through,
        /// and the last argument is always true.
        /// </summary>
        protected async Task RequireEntityPermission(IDomainObject entity, EntityPermission requiredPermission = EntityPermission.Update, bool checkFeature = true)
        {
			await BackendServices.SecurityManager.RequireEntityPermission(entity, requiredPermission, checkFeature, true);			
        }

        /// <summary>
        /// Asks ProcessorFactory for a processor on every call; nothing is cached in this class.
        /// </summary>
        protected IEntityProcessor<TDomain> GetProcessor<TDomain>() where TDomain : class, IDomainObject, new()
        {
            var processor = BackendServices.ProcessorFactory.CreateEntityProcessor<TDomain>(BackendServices);

            return processor;
        }

        protected IEntityRepository<TDomain> GetRepository<TDomain>() where TDomain : class, IDomainObject
        {

            return BackendServices.RepoFactory.GetRepository<TDomain>();
        }

        /// <summary>
        /// Resolves a repository by its interface type instead of by domain type.
        /// </summary>
        protected TRepo GetRepositoryByInterface<TRepo>() where TRepo : class, IRepository
		{
            return BackendServices.RepoFactory.GetRepositoryByRepositoryInterface<TRepo>();
		}

        protected IEntityRepository GetRepository(NorrorelDomainType domainType) => BackendServices.RepoFactory.GetRepository(domainType);


        /// <summary>
        /// Before Init, when no notifier exists, these return true; after Init they return the
        /// notifier's result. Messages are handed over via ToString, and a null message stays null.
        /// The methods are virtual so subclasses can replace the reporting.
        /// </summary>
        protected virtual bool NotifyProgress(int amount, int total) => _notifier?.NotifyProgress(amount, total) ?? true;
        protected virtual bool NotifyProgress(object message, int progressPercentage) => _notifier?.NotifyProgress(message?.ToString(), progressPercentage) ?? true;
        protected virtual void NotifyProgressFinished(object message = null) => _notifier?.NotifyProgressFinished(message?.ToString());



        #region CanSetForeignKeys, EnumFields, Blobs

        /// <summary>
        /// The lambda overloads turn the property expression into its property path string and call
        /// the string overload. For example, a lambda that selects a foreign-key id property yields
        /// that property's name.
        /// </summary>
        public Task<FunctionResponse> SetForeignKey(Expression<Func<T, int>> foreignKeyIdProperty, int? foreignKeyId) => SetForeignKey(foreignKeyIdProperty?.PropertyPath(), foreignKeyId);
        public Task<FunctionResponse> SetForeignKey(Expression<Func<T, int?>> foreignKeyIdProperty, int? foreignKeyId) => SetForeignKey(foreignKeyIdProperty?.PropertyPath(), foreignKeyId);
        /// <summary>
        /// Sets a foreign-key id on Entity by property name. The field metadata must exist, and any
        /// exception raised by the checks leaves the property untouched.
        /// </summary>
        public async Task<FunctionResponse> SetForeignKey(string foreignKeyIdPropertyName, int? foreignKeyId)
        {
            var entityType = Entity.GetType();
            var fieldInfo = NorrorelMetaModel.GetClassInfo(entityType)?.GetFieldInfo(foreignKeyIdPropertyName);
            Ensure.NotNull(fieldInfo, $"Couldn't find property '{entityType.Name}.{foreignKeyIdPropertyName}'");
            // Only plain and variable-type foreign keys are accepted; any other ForeignKeyType
            // fails the RequireCondition below.
            var isFk = fieldInfo.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId;
            var isVariableFk = fieldInfo.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType;
            RequireCondition(isFk || isVariableFk, $"Tried to set foreignkey for '{entityType}.{foreignKeyIdPropertyName}' but couldn't find ForeignKeyInfo in de MetaModel  !");
            // A new entity may always set the key. An existing entity may change it only when the
            // field is not read-only for existing entities.
            RequireCondition(((IDomainObject)(object)Entity).IsNew || !fieldInfo.IsReadOnlyForExistingEntity, $"Tried to set foreignkey for '{entityType}.{foreignKeyIdPropertyName}' which is not a new entity");

            IDomainObject fkEntity = null;
            // Null and 0 both mean "no reference": no lookup or permission check runs, and the
            // value is written as given, so null stays null and 0 stays 0.
            if (foreignKeyId != null && foreignKeyId.Value != 0)
            {
                var foreignkeyDomainType = NorrorelDomainType.GetByType(fieldInfo.ForeignObjectType);
                if (isVariableFk)
                {
                    // For variable-type keys, the target domain type comes from a sibling string
                    // property named in the metadata. That property must hold a valid domain type
                    // name before this call, or Ensure.NotNull fails.
                    var foreigntype = NorrorelDomainType.GetByName(Entity.GetPropertyValue(fieldInfo.ForeignTypeNamePropertyName) as string);
                    Ensure.NotNull(foreigntype, "Not a valid domaintype for " + fieldInfo.ClassName + "." + fieldInfo.ForeignTypeNamePropertyName);
                    foreignkeyDomainType = foreigntype;
                }

                var repo = BackendServices.RepoFactory.GetRepository(foreignkeyDomainType);
                // Loads the referenced entity with a reduced field set, only so the caller's
                // Update permission on it can be checked.
                fkEntity = await repo.GetById(foreignKeyId.Value, EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
                await RequireEntityPermission(fkEntity, EntityPermission.Update, checkFeature: true);
            }

            // Written only after every check has passed.
            Entity.SetPropertyValue(foreignKeyIdPropertyName, foreignKeyId);
            return FunctionResponse.Ok();
        }

        /// <summary>
        /// The blob overloads resolve the property path and share SetBlobForeignKey, for both blob
        /// values and blob objects.
        /// </summary>
        public Task<FunctionResponse> SetBlobValueForeignKey<TBlobValue>(TBlobValue entity, Expression<Func<TBlobValue, int>> foreignKeyIdProperty, int? foreignKeyId) where TBlobValue : BlobValue => SetBlobForeignKey(entity, foreignKeyIdProperty?.PropertyPath(), foreignKeyId);
        public Task<FunctionResponse> SetBlobValueForeignKey<TBlobValue>(TBlobValue entity, Expression<Func<TBlobValue, int?>> foreignKeyIdProperty, int? foreignKeyId) where TBlobValue : BlobValue => SetBlobForeignKey(entity, foreignKeyIdProperty?.PropertyPath(), foreignKeyId);

        public Task<FunctionResponse> SetBlobObjectForeignKey<TBlobObject>(TBlobObject entity, Expression<Func<TBlobObject, int>> foreignKeyIdProperty, int? foreignKeyId) where TBlobObject : BlobObject => SetBlobForeignKey(entity, foreignKeyIdProperty?.PropertyPath(), foreignKeyId);
        public Task<FunctionResponse> SetBlobObjectForeignKey<TBlobObject>(TBlobObject entity, Expression<Func<TBlobObject, int?>> foreignKeyIdProperty, int? foreignKeyId) where TBlobObject : BlobObject => SetBlobForeignKey(entity, foreignKeyIdProperty?.PropertyPath(), foreignKeyId);

        /// <summary>
        /// Follows the same lookup, type-resolution and permission flow as SetForeignKey. It works
        /// on the blob instance passed in instead of Entity, and metadata comes from the blob's
        /// runtime type.
        /// </summary>
        public async Task<FunctionResponse> SetBlobForeignKey(object blobvalue, string foreignKeyIdPropertyName, int? foreignKeyId)
        {
            Ensure.NotNull(blobvalue, "blobvalue cannot be null when setting foreign key");
            var blobtype = blobvalue.GetType();

            var fieldInfo = NorrorelMetaModel.GetClassInfo(blobtype)?.GetFieldInfo(foreignKeyIdPropertyName);
            Ensure.NotNull(fieldInfo, $"Couldn't find property '{blobtype.Name}.{foreignKeyIdPropertyName}'");
            var isFk = fieldInfo.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId;
            var isVariableFk = fieldInfo.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType;
            RequireCondition(isFk || isVariableFk, $"Tried to set foreignkey for '{blobtype}.{foreignKeyIdPropertyName}' but couldn't find ForeignKeyInfo in de MetaModel  !");

            IDomainObject fkEntity = null;
            if (foreignKeyId != null && foreignKeyId.Value != 0)
            {
                var foreignkeyDomainType = NorrorelDomainType.GetByType(fieldInfo.ForeignObjectType);
                if (isVariableFk)
                {
                    var foreigntype = NorrorelDomainType.GetByName(blobvalue.GetPropertyValue(fieldInfo.ForeignTypeNamePropertyName) as string);
                    Ensure.NotNull(foreigntype, "Not a valid domaintype for " + fieldInfo.ClassName + "." + fieldInfo.ForeignTypeNamePropertyName);
                    foreignkeyDomainType = foreigntype;
                }

                var repo = BackendServices.RepoFactory.GetRepository(foreignkeyDomainType);
                fkEntity = await repo.GetById(foreignKeyId.Value, EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
                await RequireEntityPermission(fkEntity, EntityPermission.Update, checkFeature: true);
            }

            // Set by name on the blob instance that was passed in, not on Entity.
            blobvalue.SetPropertyValue(foreignKeyIdPropertyName, foreignKeyId);

            return FunctionResponse.Ok();
        }

        public FunctionResponse SetEnum(Expression<Func<T, string>> enumNameProperty, NorrorelEnum value) => SetEnum(enumNameProperty?.PropertyPath(), value);
        /// <summary>
        /// Stores the enum's Name string in the named field, and a null value writes null. It
        /// follows the same new-or-writable rule as the foreign-key setter.
        /// </summary>
        FunctionResponse SetEnum(string enumNamePropertyName, NorrorelEnum value)
		{
            var entityType = Entity.GetType();
            var fieldInfo = NorrorelMetaModel.GetClassInfo(entityType)?.GetFieldInfo(enumNamePropertyName);
			Ensure.NotNull(fieldInfo, $"Couldn't find property '{entityType.Name}.{enumNamePropertyName}'");
			RequireCondition(((IDomainObject)(object)Entity).IsNew || !fieldInfo.IsReadOnlyForExistingEntity, $"Tried to set Enum for '{entityType}.{enumNamePropertyName}' which is not a new entity");

			Entity.SetPropertyValue(enumNamePropertyName, value?.Name);

			return FunctionResponse.Ok();
		}
        #endregion
    }
}
