/*
 * Base for a view model that edits one part of an entity belonging to a parent edit view model. It
 * holds the typed entity and works out read and update access from the data permissions on that
 * entity. Newly-created and view-mode state are read from the parent rather than stored. Each
 * public lifecycle method (refresh, open, close, save) runs an overridable On... hook through
 * ExecuteWithLogging, so subclasses override only the hooks. GetFieldsForValidation uses
 * reflection over form-context properties to return the entity property paths that their fields
 * bind to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Notifications;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.Base;

public abstract class EditViewModelPartBase<T> : ViewModelBase, IEditViewModelPart, IHasEntity<T> where T:class, IDomainObject
{
    #region Base Properties

    private T _entity;

    public T Entity
    {
        get { return _entity; }
        set
        {
            // HasAccessRead and HasAccessUpdate are computed from Entity, so both are re-announced
            // here; without this, bindings would keep the access values of the previous entity.
            _entity = value;
            OnPropertyChanged(nameof(HasAccessRead));
            OnPropertyChanged(nameof(HasAccessUpdate));
            OnPropertyChanged(nameof(Entity));
        }
    }

    IDomainObject IHasEntity.Entity => Entity;

    public bool IsNewlyCreatedEntity
    {
        // Needs Parent to be an IEditViewModel that also implements IHasEntity; otherwise
        // ParentViewModel is null or the cast throws.
        get => ((IHasEntity)ParentViewModel).IsNewlyCreatedEntity;
        // The assigned value is ignored; assigning only re-raises notifications so bindings read
        // the parent's value again and AllowChangeCode is re-evaluated.
        set
        {
            NotifyOfPropertyChange(nameof(IsNewlyCreatedEntity));
            OnPropertyChanged(nameof(AllowChangeCode));
        }
    }

    public bool IsViewMode => ParentViewModel.IsViewMode;

    /// <summary>
    /// True only when the entity already exists, the client permits changing item codes, and the
    /// parent is not in view mode; for a new entity it is false whatever the permission says.
    /// </summary>
    public bool AllowChangeCode => !IsNewlyCreatedEntity && ClientContext.Permissions.AllowChangingCodesOfItems && !IsViewMode;

    public virtual void UpdateEntity(IDomainObject entity)
    {
        // Throws InvalidCastException if entity is not a T; going through the Entity setter raises
        // the access notifications.
        Entity = (T)entity;
    }

    /// <summary>
    /// Create and delete are denied unless a subclass overrides them.
    /// </summary>
    public virtual bool HasAccessCreate => false;
    public virtual bool HasAccessRead => Permissions.HasDataPermission(Entity, EntityPermission.Read);
    public virtual bool HasAccessUpdate => Permissions.HasDataPermission(Entity, EntityPermission.Update);
    public virtual bool HasAccessDelete => false;

    #endregion Base Properties

    #region Standard Properties

    IObservableCollection<IScreen> INorrorelViewModel.Items => Items;

    /// <summary>
    /// Null when Parent is not an IEditViewModel, and IsViewMode and IsNewlyCreatedEntity
    /// dereference it.
    /// </summary>
    public IEditViewModel ParentViewModel => Parent as IEditViewModel;

    private bool _hasTabValidationErrors;

    public virtual bool HasTabValidationErrors
    {
        get { return _hasTabValidationErrors; }
        set
        {
            _hasTabValidationErrors = value;
            OnPropertyChanged(nameof(HasTabValidationErrors));
        }
    }

    /// <summary>
    /// Use this when permissions change without a new Entity being set; it also covers the create
    /// and delete flags that subclasses may override.
    /// </summary>
    public virtual void NotifyHasAccessProperties()
    {
        NotifyOfPropertyChange(nameof(HasAccessRead));
        NotifyOfPropertyChange(nameof(HasAccessUpdate));
        NotifyOfPropertyChange(nameof(HasAccessCreate));
        NotifyOfPropertyChange(nameof(HasAccessDelete));
    }
    #endregion Standard Properties

    #region Methods

    /// <summary>
    /// Each lifecycle method follows the same pattern: the public method wraps the matching virtual
    /// hook in ExecuteWithLogging, passing the hook name.
    /// </summary>
    public async Task AfterEntityRefresh()
    {
        await ExecuteWithLogging(OnAfterEntityRefresh, nameof(OnAfterEntityRefresh));
    }

    protected virtual Task OnAfterEntityRefresh()
    {
        return Task.CompletedTask;
    }


    public async Task BeforeEntityOpen()
    {
        await ExecuteWithLogging(OnBeforeEntityOpen, nameof(OnBeforeEntityOpen));
    }
    protected virtual Task OnBeforeEntityOpen()
    {
        return Task.CompletedTask;
    }

    public async Task WhileEntityOpen()
    {
        await ExecuteWithLogging(OnWhileEntityOpen, nameof(OnWhileEntityOpen));
    }

    protected virtual Task OnWhileEntityOpen()
    {
        return Task.CompletedTask;
    }

    public async Task AfterEntityOpen()
    {
        await ExecuteWithLogging(OnAfterEntityOpen, nameof(OnAfterEntityOpen));
    }

    protected virtual Task OnAfterEntityOpen()
    {
        return Task.CompletedTask;
    }

    public async Task BeforeEntityClose()
    {
        await ExecuteWithLogging(OnBeforeEntityClose, nameof(OnBeforeEntityClose));
    }

    protected virtual Task OnBeforeEntityClose()
    {
        return Task.CompletedTask;
    }

    public async Task AfterEntityClose()
    {
        await ExecuteWithLogging(OnAfterEntityClose, nameof(OnAfterEntityClose));
    }

    public virtual Task OnAfterEntityClose()
    {
        return Task.CompletedTask;
    }

    public async Task AfterEntitySave()
    {
        await ExecuteWithLogging(OnAfterEntitySave, nameof(OnAfterEntitySave));
    }

    public virtual Task OnAfterEntitySave()
    {
        return Task.CompletedTask;
    }

    public virtual Task HandleAsync(EntityNotification message, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public virtual Task HandleAsync(NorrorelWorkingDatasetKey message, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public virtual List<string> GetFieldsForValidation()
    {
        // Collects every public property whose type is or implements INorrorelFormContext; null values
        // are dropped in GetBoundFields.
        IEnumerable<INorrorelFormContext> norrorelContexts = GetType()
            .GetProperties()
            .Where(x => typeof(INorrorelFormContext).IsAssignableFrom(x.PropertyType))
            .Select(x => x.GetValue(this) as INorrorelFormContext);

        return GetBoundFields(norrorelContexts);
    }

    protected List<string> GetBoundFields(params INorrorelFormContext[] formContexts)
    {
        return GetBoundFields(formContexts.ToList());
    }
    /// <summary>
    /// A binding path such as "Entity.Name" becomes "Name", while "Lookup.Id" is kept unchanged.
    /// Null contexts and fields without a binding path are skipped. Paths found in several contexts
    /// appear once.
    /// </summary>
    protected List<string> GetBoundFields(IEnumerable<INorrorelFormContext> formContexts)
    {
        return formContexts
            .Where(x => x != null)
            .SelectMany(x => x
                .FormFields
                .Where(y => y.ValueBindingPath != null)
                .Select(y => y.ValueBindingPath.StartsWith("Entity.") ? y.ValueBindingPath.Substring("Entity.".Length) : y.ValueBindingPath))
            .Distinct()
            .ToList();
    }
    #endregion Methods

}
