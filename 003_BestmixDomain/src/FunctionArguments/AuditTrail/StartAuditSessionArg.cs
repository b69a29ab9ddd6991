/*
 * Passes the collection of entity ids for which an audit session is started.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.AuditTrail
{
  public class StartAuditSessionArg: CustomFunctionArgument
  {
    public EntityIdBlobCollection EntityIds { get; set; }
  }
}
