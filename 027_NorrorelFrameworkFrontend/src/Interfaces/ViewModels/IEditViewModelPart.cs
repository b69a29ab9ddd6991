/*
 * Declares a view model that holds an entity, can have it replaced, and lists fields for
 * validation. It is called before and after the entity opens and closes, and after a refresh or a
 * save.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IEditViewModelPart : INorrorelViewModel, IHasEntity, IHasFieldsForValidation
{
    void UpdateEntity(IDomainObject entity);

    Task AfterEntityRefresh();

    Task BeforeEntityOpen();

    Task AfterEntityOpen();

    Task BeforeEntityClose();

    Task AfterEntityClose();

    Task AfterEntitySave();
}
