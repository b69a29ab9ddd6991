namespace Bestmix.Domain.Blobs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Norrorel.Framework.Blobs;

    /// <summary>
    /// Klasse für die Kollektion der Preiswerte des Futtemittels
    /// </summary>
    public class IngredientPriceValueCollection : BlobValueCollection<IngredientPriceValue>, ICloneable
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public IngredientPriceValueCollection()
        {
        }

        /// <summary>
        /// Konstruktor 
        /// </summary>
        /// <param name="content">Inhalt</param>
        public IngredientPriceValueCollection(IEnumerable<IngredientPriceValue> content)
        {
            // Content is added as given, without cloning, so the new collection shares the same
            // element instances as the source.
            this.AddRange(content);
        }

        #region ICloneable Member

        /// <summary>
        /// Erstellt eine Kopie dieser Instanz.
        /// </summary>
        /// <returns>Geklonte Instanz</returns>
        public IngredientPriceValueCollection Clone()
        {
            IngredientPriceValueCollection result = new IngredientPriceValueCollection();

            // Each element is cloned, so edits to the copy's prices leave this collection's values
            // unchanged.
            result.AddRange(this.Select(x => x.Clone()));

            return result;
        }

        #endregion

        #region ICloneable Member

        /// <summary>
        /// Erstellt eine Kopie dieser Instanz.
        /// </summary>
        /// <returns>Geklonte Instanz</returns>
        object ICloneable.Clone()
        {
            // The untyped ICloneable entry forwards to the typed Clone, so both paths give the
            // same deep copy.
            return this.Clone();
        }
        #endregion
    }
}
