/*
 * Argument for a supplier update from a source working copy to a target. Source and target each
 * carry their own id and domain type name as plain strings, so the two types can differ.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.HasSuppliers;

public class HasSupplierUpdateArg : CustomFunctionArgument
{
    public HasSupplierUpdateArg(int sourceWorkingCopyId, string sourceDomainTypeName, int targetId, string targetDomainTypeName)
    {
        SourceWorkingCopyId = sourceWorkingCopyId;
        SourceDomainTypeName = sourceDomainTypeName;
        TargetId = targetId;
        TargetDomainTypeName = targetDomainTypeName;
    }

    public int SourceWorkingCopyId { get; set; }

    public string SourceDomainTypeName { get; set; }


    public int TargetId { get; set; }

    public string TargetDomainTypeName { get; set; }
}
