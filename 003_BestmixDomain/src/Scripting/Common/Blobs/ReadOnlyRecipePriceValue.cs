/*
 * Exposes a RecipePriceCalculationCollection from the Dtos namespace to scripts through one
 * read-only value kind bound to the name "PricelistPrice". RegisterScriptObjectClass gives the
 * runtime PopulateIntellisense so the editor can list the collection's names for that kind. The
 * IRecipePriceValueScriptConverter comes from Runtime through the Converter property.
 * RecipePriceValues wraps the same collection with a writable kind under the same name.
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
    public class ReadOnlyRecipePriceValues : NorrorelScriptBlobCollection<RecipePriceCalculationCollection>
    {
        #region Private Fields

        /// <summary>
        /// Backing field reached through the ref in NorrorelLazy.Use.
        /// </summary>
        private IRecipePriceValueScriptConverter _scriptConverter;

        #endregion

        #region Public Fields

        public ReadOnlyRecipePriceValue Value;
        #endregion

        #region Public Properties

        /// <summary>
        /// Looks up IRecipePriceValueScriptConverter from Runtime; a registration of another type
        /// makes the cast throw InvalidCastException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public override IRecipePriceValueScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter,
                                                                         () => (IRecipePriceValueScriptConverter)Runtime.GetConverter(
                                                                             typeof(IRecipePriceValueScriptConverter)));

        #endregion

        #region Construction

        /// <summary>
        /// Passes false to the base and binds the single read-only kind.
        /// </summary>
        public ReadOnlyRecipePriceValues() : base(false)
        {
            Value = new ReadOnlyRecipePriceValue(this);
        }

        #endregion

        #region Public Methods

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            runtime.AddScriptObjectType(typeof(ReadOnlyRecipePriceValues), PopulateIntellisense);
        }

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
        {
            // The names are looked up by RecipePriceCalculationCollection, so they match those of
            // RecipePriceValues.
            var names = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(RecipePriceCalculationCollection));
            var types = new[]
                        {
                            typeof(ReadOnlyRecipePriceValue)
                        };

            editor.AddIndexerIntellisense(types, names);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the converter without storing it in _scriptConverter.
        /// </summary>
        private IRecipePriceValueScriptConverter GetConverter()
        {
            return (IRecipePriceValueScriptConverter)Runtime.GetConverter(typeof(IRecipePriceValueScriptConverter));
        }
        #endregion
    }

    // CHILD DEFINITIONS

    #region Values
    public sealed class ReadOnlyRecipePriceValue : NorrorelScriptBlobReadOnlyValue<ReadOnlyRecipePriceValues, RecipePriceCalculationCollection, RecipePriceCalculationValue>
    {
        #region Construction

        /// <summary>
        /// The field is called Value, but the name given to the base is "PricelistPrice";
        /// RecipePriceValue uses the same string.
        /// </summary>
        public ReadOnlyRecipePriceValue(ReadOnlyRecipePriceValues parent) : base(parent, "PricelistPrice") { }

        #endregion
    }

    #endregion
}
