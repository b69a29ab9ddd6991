/*
 * Pairs an ingoing material's typed id with the ReplaceDeclarationInputArgument to apply to it.
 * Both are set in the constructor and can still be reassigned afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas;

public class ReplaceDeclarationInputArgumentWithIngoingMaterial
{
    public ReplaceDeclarationInputArgumentWithIngoingMaterial(NorrorelTypedId ingoingMaterialTypedId, ReplaceDeclarationInputArgument replaceDeclarationInputArgument)
    {
        IngoingMaterialTypedId = ingoingMaterialTypedId;
        ReplaceDeclarationInputArgument = replaceDeclarationInputArgument;
    }

    public NorrorelTypedId IngoingMaterialTypedId { get; set; }
    public ReplaceDeclarationInputArgument ReplaceDeclarationInputArgument { get; set; }

}
