/*
 * Declares a view model that owns an entity's lifecycle: creating a new one from API functions and
 * arguments, opening an entity or one of its working copies with an optional password, saving, and
 * closing.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IManagesEntity : IHasEntity,
    ICanSave
{
    Task CreateNew(params ApiFunctionWithArgument[] apiFunctionsWithArguments);

    Task OpenEntity(int entityId, string? entityPassword = null);

    Task OpenWorkingCopy(int entityId,
        int workingCopyId,
        string? entityPassword = null);

    Task CloseEntity();
}
