/*
 * Gives price-calculation scripts the price values of a RecipePriceCalculation. The cached wrapper
 * is rebuilt whenever the source's RecipePriceValues collection is replaced by a different
 * instance. This class has no reset method, so a stale wrapper is detected on each Price read by
 * comparing references.
 */
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Scripting.Common.Blobs;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipePriceCalculation;

[CompileWithDynamicStubs]
public sealed class RecipePricelist : NorrorelScriptObject
{
    /// <summary>
    /// This holds the last collection instance seen, which is compared by reference to decide
    /// whether the cached wrapper still matches the source.
    /// </summary>
    private RecipePriceCalculationCollection? _recipePriceValues;
    private RecipePriceValues? _scriptRecipePriceValue;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        // The price values type is registered only when AddScriptObjectType returns true for
        // RecipePricelist.
        if (runtime.AddScriptObjectType(typeof(RecipePricelist), null))
        {
            RecipePriceValues.RegisterScriptObjectClass(runtime);
        }
    }

    private Dtos.RecipePriceCalculation Source => (Dtos.RecipePriceCalculation)SourceObject!;

    #region Properties

    public RecipePriceValues Price
    {
        get
        {
            var newValues = Source.RecipePriceValues;

            // Equality here is by reference. Replacing the collection with a new object of
            // identical content still forces a rebuild, while changes made in place to the same
            // object keep the wrapper. For example, the first read stores the collection and
            // builds a wrapper. If Source.RecipePriceValues is later swapped, the next read stores
            // the new collection, clears the wrapper, and LazyGetProperty builds a fresh one.
            if (!ReferenceEquals(newValues, _recipePriceValues))
            {
                _recipePriceValues = newValues;
                _scriptRecipePriceValue = null;
            }

            return LazyGetProperty(ref _scriptRecipePriceValue, _recipePriceValues);
        }
    }

    #endregion
}
