/*
 * Carries the source and target ids, the domain type name and the copy flags for copying one
 * existing entity onto another. As a CustomFunctionArgument, it converts implicitly to a
 * FunctionArgument that wraps it as a JSON object.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Core;

public class CreateCopyFromExistingEntityArgument : CustomFunctionArgument
{
    /// <summary>
    /// This constructor leaves ExactCopy false, while the other constructor defaults it to true.
    /// </summary>
    public CreateCopyFromExistingEntityArgument()
    {
    }

    public CreateCopyFromExistingEntityArgument(int sourceEntityId, int targetEntityId, string domainTypeName, bool isSelectiveCopy = false, bool exactCopy = true)
    {
        SourceEntityId = sourceEntityId;
        TargetEntityId = targetEntityId;
        DomainTypeName = domainTypeName;
        IsSelectiveCopy = isSelectiveCopy;
        ExactCopy = exactCopy;
    }

    public int SourceEntityId { get; set; }

    public int TargetEntityId { get; set; }

    public string DomainTypeName { get; set; }

    public bool IsSelectiveCopy { get; set; }

    public bool ExactCopy { get; set; }
}
