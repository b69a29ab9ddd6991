using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

/// <summary>
/// The delete actions a RefMapDto carries, as the bytes of NorrorelForeignKeyDeleteAction.
/// </summary>
internal static class DeleteActions
{
    public const byte BlockRelation = (byte)NorrorelForeignKeyDeleteAction.Blocking;
    public const byte CascadeDeleteRelation = (byte)NorrorelForeignKeyDeleteAction.CascadeDeleteRelatedChild;
    public const byte CascadeDeleteEntity = (byte)NorrorelForeignKeyDeleteAction.CascadeDeleteFullEntity;
}
