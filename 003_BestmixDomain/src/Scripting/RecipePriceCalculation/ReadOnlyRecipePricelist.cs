/*
 * Gives price-calculation scripts read-only access to a RecipePriceCalculation's price values. The
 * values are wrapped lazily, and ResetSourceObject discards the wrapper before binding a new
 * calculation. Registration adds only the ReadOnlyRecipePriceValues type.
 */
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Scripting.Common.Blobs;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipePriceCalculation;

[CompileWithDynamicStubs]
public sealed class ReadOnlyRecipePricelist : NorrorelScriptObject
{
    private ReadOnlyRecipePriceValues? _scriptRecipePriceValue;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        ReadOnlyRecipePriceValues.RegisterScriptObjectClass(runtime);
    }

    /// <summary>
    /// This casts the untyped SourceObject to the calculation DTO, and any other type throws
    /// InvalidCastException.
    /// </summary>
    private Dtos.RecipePriceCalculation Source => (Dtos.RecipePriceCalculation)SourceObject!;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetSourceObject(Dtos.RecipePriceCalculation recipePriceCalculation)
    {
        // The wrapper is cleared first, so the next Price read wraps the new calculation's values.
        ResetState();

        SourceObject = recipePriceCalculation;
    }

    private void ResetState()
    {
        _scriptRecipePriceValue = null;
    }

    #region Properties

    public ReadOnlyRecipePriceValues Price
    {
        // The wrapper is built from Source.RecipePriceValues on first read and reused until
        // ResetState clears it.
        get => LazyGetProperty(ref _scriptRecipePriceValue, Source.RecipePriceValues);
    }

    #endregion
}
