/*
 * Holds one security role by its id, together with the function permissions to apply. The list
 * starts empty rather than null, so callers can add to it directly.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs.Common;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchProcessingSecurityRoleRow : BatchProcessingRowBase
{
    public int SecurityRoleId { get; set; }

    [JsonIgnore]
    public ListSecurityRole SecurityRole => GetListObject<ListSecurityRole>(SecurityRoleId);

    [JsonIgnore]
    public override string Id => $"{SecurityRoleId}";

    public List<FunctionPermission> FunctionPermissions { get; set; } = new();
}
