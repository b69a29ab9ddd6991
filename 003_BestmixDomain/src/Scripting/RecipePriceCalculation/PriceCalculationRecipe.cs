/*
 * Exposes a recipe's parameter values to price-calculation scripts as a read-only wrapper. The
 * wrapper is built lazily from Recipe.ParameterValues and dropped whenever ResetSourceObject
 * rebinds the source. Registration adds only the parameter-values type.
 */
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Scripting.Common.Blobs;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipePriceCalculation;

[CompileWithDynamicStubs]
public sealed class PriceCalculationRecipe : NorrorelScriptObject
{
    private ReadOnlyParameterValues? _scriptParameters;

    public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        ReadOnlyParameterValues.RegisterScriptObjectClass(runtime);
    }

    /// <summary>
    /// This casts SourceObject to the domain Recipe and assumes ResetSourceObject has set it.
    /// </summary>
    private Recipe Source => (Recipe)SourceObject!;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetSourceObject(Recipe recipe)
    {
        // The cached wrapper is cleared before the new recipe is bound, so Parameters never
        // returns values from the previous recipe.
        ResetState();

        SourceObject = recipe;
    }

    private void ResetState()
    {
        _scriptParameters = null;
    }

    #region Properties

    public ReadOnlyParameterValues Parameters
    {
        get => LazyGetProperty(ref _scriptParameters, Source.ParameterValues);
    }

    #endregion
}
