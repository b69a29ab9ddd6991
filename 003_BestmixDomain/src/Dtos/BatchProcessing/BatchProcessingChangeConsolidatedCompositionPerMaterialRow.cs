/*
 * A consolidated composition row keyed material first: its Id joins the material typed id and
 * RecipeId with a pipe, and EntityTypedId names the recipe as a typed id.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingChangeConsolidatedCompositionPerMaterialRow : BatchProcessingChangeConsolidatedCompositionMaterialRow
    {
        public NorrorelTypedId EntityTypedId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, RecipeId);

        /// <summary>
        /// Resolved from RecipeId through GetListObject on every read and kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId, true);
        
        public override string Id => $"{MaterialTypedId}|{RecipeId}";
    }
}
