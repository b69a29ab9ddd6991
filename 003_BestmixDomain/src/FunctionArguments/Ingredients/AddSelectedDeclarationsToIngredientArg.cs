/*
 * Bundles the declaration ingredients chosen for an ingredient with optional declaration set and
 * method ids. All three values stay settable after construction.
 */
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Ingredients;
public class AddSelectedDeclarationsToIngredientArg : CustomFunctionArgument
{
    public AddSelectedDeclarationsToIngredientArg(IEnumerable<ListDeclarationIngredient> declarationIngredients,
        int? declarationSetId,
        int? declarationMethodId)
    {
        DeclarationIngredients = declarationIngredients;
        DeclarationSetId = declarationSetId;
        DeclarationMethodId = declarationMethodId;
    }

    /// <summary>
    /// Kept as IEnumerable, not materialised, so a deferred query is re-evaluated each time it is
    /// enumerated.
    /// </summary>
    public IEnumerable<ListDeclarationIngredient> DeclarationIngredients { get; set; }
    public int? DeclarationSetId { get; set; }
    public int? DeclarationMethodId { get; set; }
}
