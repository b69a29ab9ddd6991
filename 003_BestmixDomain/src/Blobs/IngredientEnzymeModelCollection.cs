namespace Bestmix.Domain.Blobs
{
    using System.Collections.Generic;
    using System.Linq;
    using Norrorel.Framework.Blobs;

    /// <summary>
    /// Klasse für die Kollektion der Enzymmodelle eines Futtermittels
    /// </summary>
    public class IngredientEnzymeModelCollection : BlobValueCollection<IngredientEnzymeModel>
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public IngredientEnzymeModelCollection()
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="content">Inhalt</param>
        public IngredientEnzymeModelCollection(IEnumerable<IngredientEnzymeModel> content)
        {
            // A null content argument is passed straight to AddRange.
            this.AddRange(content);
        }

        /// <summary>
        /// Entfernt Einträge ohne Enzymmodell
        /// </summary>
        /// <returns>Kollektion ohne Einträge ohne Enzymmodell</returns>
        public override BlobValueCollection<IngredientEnzymeModel> WithoutEmpty()
        {
            // Keeps only entries with an enzyme model ID; entries that name an animal type alone
            // are dropped, and the result is a new collection, not a filtered view of this one.
            return new IngredientEnzymeModelCollection(this.Where(x => x.EnzymeModelId.HasValue));
        }
    }
}
