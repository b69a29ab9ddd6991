/*
 * Writable counterpart of ReadOnlyRecipePriceValues, over the same
 * RecipePriceCalculationCollection. Its single value kind is bound to the name "PricelistPrice"
 * and derives from NorrorelScriptBlobValue. Registration passes PopulateIntellisense to the
 * runtime, and the converter comes from Runtime through Converter, using the same interface as the
 * read-only wrapper.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos;
using JetBrains.Annotations;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.Common.Blobs
{
    public class RecipePriceValues : NorrorelScriptBlobCollection<RecipePriceCalculationCollection>
    {
        #region Private Fields

        /// <summary>
        /// Backing field for Converter.
        /// </summary>
        private IRecipePriceValueScriptConverter _scriptConverter;

        #endregion

        #region Public Fields

        public RecipePriceValue Value;
        #endregion

        #region Public Properties

        /// <summary>
        /// Same IRecipePriceValueScriptConverter lookup as the read-only wrapper.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public override IRecipePriceValueScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter,
                                                                         () => (IRecipePriceValueScriptConverter)Runtime.GetConverter(
                                                                             typeof(IRecipePriceValueScriptConverter)));

        #endregion

        #region Construction

        public RecipePriceValues() : base(false)
        {
            // The base receives false and the one value kind is bound to this collection.
            Value = new RecipePriceValue(this);
        }

        #endregion

        #region Public Methods

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            // Registers this type separately from ReadOnlyRecipePriceValues.
            runtime.AddScriptObjectType(typeof(RecipePriceValues), PopulateIntellisense);
        }

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
        {
            var names = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(RecipePriceCalculationCollection));
            // Offers only the writable kind for this type.
            var types = new[]
                        {
                            typeof(RecipePriceValue)
                        };

            editor.AddIndexerIntellisense(types, names);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Uncached lookup of the same converter.
        /// </summary>
        private IRecipePriceValueScriptConverter GetConverter()
        {
            return (IRecipePriceValueScriptConverter)Runtime.GetConverter(typeof(IRecipePriceValueScriptConverter));
        }
        #endregion
    }

    // CHILD DEFINITIONS

    #region Values
    public sealed class RecipePriceValue : NorrorelScriptBlobValue<RecipePriceValues, RecipePriceCalculationCollection, RecipePriceCalculationValue>
    {
        #region Construction

        /// <summary>
        /// Maps the script field Value to "PricelistPrice" with no Get or Set override.
        /// </summary>
        public RecipePriceValue(RecipePriceValues parent) : base(parent, "PricelistPrice") { }

        #endregion
    }
    #endregion
}
