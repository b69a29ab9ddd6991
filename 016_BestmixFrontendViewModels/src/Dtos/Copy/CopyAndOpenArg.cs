/*
 * Bundles the id of the entity to copy, whether the copy is selective, and its copy argument, all
 * fixed in the constructor but still settable later.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Dtos.Copy;

public class CopyAndOpenArg
{
    public CopyAndOpenArg(int sourceEntityId, bool isSelectiveCopy, ICopyArgument copyArgument)
    {
        SourceEntityId = sourceEntityId;
        IsSelectiveCopy = isSelectiveCopy;
        CopyArgument = copyArgument;
    }

    public int SourceEntityId { get; set; }
    public bool IsSelectiveCopy { get; set; }
    public ICopyArgument CopyArgument { get; set; }
}
