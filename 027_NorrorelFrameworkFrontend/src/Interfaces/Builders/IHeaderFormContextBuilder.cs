using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Validation;

namespace Norrorel.Framework.Frontend.Interfaces.Builders;

/// <summary>
/// Returns interfaces that are used to initialize a form context
/// </summary>
public interface IHeaderFormContextBuilder
{

    /// <summary>
    /// Create context for form containing only the header fields
    /// of the entity. These fields are always shown in new detail screens
    /// </summary>
    Task<NorrorelFormContext<T>> CreateHeaderForm<T>(IHasEntity<T> vm) where T : class, IDomainObject;

    /// <summary>
    /// Create context for form containing only the header fields
    /// of the entity. These fields are always shown in new detail screens
    /// </summary>
    Task<NorrorelFormContext2<TViewModel>> CreateHeaderForm<TViewModel, TEntity>(TViewModel viewModel)
        where TViewModel : class, INorrorelViewModel, IHasEntity<TEntity> where TEntity : class, IDomainObject;
}
