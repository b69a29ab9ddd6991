namespace Bestmix.Domain.Blobs
{
    using Norrorel.Framework.Blobs;

    /// <summary>
    /// Klasse für die Kollektion der Produktionslinien eines Futtermittels
    /// </summary>
    public class IngredientProductSourceCollection : BlobValueCollection<IngredientProductSourceValue>
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public IngredientProductSourceCollection()
        {
        }
    }
}
