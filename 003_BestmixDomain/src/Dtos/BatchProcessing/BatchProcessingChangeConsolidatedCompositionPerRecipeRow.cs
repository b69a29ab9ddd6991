/*
 * Exposes a consolidated-composition row's recipe as a typed id and as a list object, both
 * resolved from the inherited RecipeId.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingChangeConsolidatedCompositionPerRecipeRow : BatchProcessingChangeConsolidatedCompositionMaterialRow
    {
 
        [JsonIgnore]
        public NorrorelTypedId EntityTypedId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, RecipeId);

        /// <summary>
        /// The key joins RecipeId and MaterialTypedId with a pipe.
        /// </summary>
        public override string Id => $"{RecipeId}|{MaterialTypedId}";

        [JsonIgnore]
        public ListRecipe Recipe =>GetListObject<ListRecipe>(RecipeId, true);
    
    }
}
