/*
 * Custom-function argument that carries a description and an extended description as multilingual
 * texts. Both are settable and may be null.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Core;

public class SetDescriptionsArg : CustomFunctionArgument, IHasMultiLanguageDescriptions
{
    public SetDescriptionsArg(MultiLanguageText? description, MultiLanguageText? extendedDescription) 
    {
        Description = description;
        ExtendedDescription = extendedDescription;
    }
    public MultiLanguageText? Description { get; set; }
    public MultiLanguageText? ExtendedDescription { get; set; }
}
