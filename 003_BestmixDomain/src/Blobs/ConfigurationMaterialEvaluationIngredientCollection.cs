using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Stores all the Business objects that are involved to build the association for MaterialEvaluationIngredients for a configuration.
    /// <para>For example, we store all selected Ingredient for MaterialEvaluationIngredient.</para>
    /// </summary>
    public class ConfigurationMaterialEvaluationIngredientCollection : BlobValueCollection<MaterialEvaluationIngredient>
    {
        /// <summary>
        /// Retrieves the Norrorel.Framework.NorrorelEnums.DomainType value that the collection covers.
        /// </summary>
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName("Ingredient");
    }
}
