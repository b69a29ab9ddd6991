/*
 * Assigns a folder id to an entity that carries one, after checking that the target folder exists
 * and holds the entity's domain type. Dummy entities take the id without any lookup, and folders
 * themselves are refused.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Exceptions;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.FunctionExecutors.Folders
{
    [ExecutesFunction(nameof(SetInitialFolder))]
    public class SetInitialFolder : FunctionExecutor<IHasFolderId>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // With no id in args.Int the call is a successful no-op.
            if (!args.Int.HasValue)
                return FunctionResponse.Ok();

            // Folders get a Fail response here, a returned result rather than the exceptions
            // thrown for lookup errors below.
            if (Entity is IFolder)
                return FunctionResponse.Fail(NorrorelTranslateToken.Errors_CannotChangeParentFolderWithSetInitialFolder);

            var targetfolderid = args.Int.Value;

            // Dummy objects skip the repository lookup and the type check below.
            if (Entity is IDomainObject { IsDummy: true })
            {
                Entity.FolderId = targetfolderid;
                return FunctionResponse.Ok();
            }

            var folder = (IFolder)await GetRepository(NorrorelDomainType.GetByName(Constants.FOLDERDOMAINTYPENAME))
                                .GetById(targetfolderid, EntityFieldMode.AllFields);

            if (folder == null)
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                    $"Tried to execute 'SetInitialFolder', but couldn't find folder (id={args.Int}) !");

            // The comparison uses the entity's runtime type, so a folder created for one domain
            // type cannot receive entities of another.
            if (folder.DomainType != NorrorelDomainType.GetByType(Entity.GetType()))
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                    $"Tried to execute 'SetInitialFolder' to a folder of type {folder.DomainType.Name} on an entity of type {Entity.GetType()} !");

            Entity.FolderId = targetfolderid;

            return FunctionResponse.Ok();
        }
    }
}
