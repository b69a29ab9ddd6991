/*
 * A composition row keyed recipe first: Id puts RecipeId before the material typed id, joined by a
 * pipe, and EntityTypedId, kept out of JSON, names the recipe as a typed id.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingChangeCompositionPerRecipeRow : BatchProcessingChangeCompositionMaterialRow
    {
        [JsonIgnore]
        public NorrorelTypedId EntityTypedId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, RecipeId);
        
        public override string Id => $"{RecipeId}|{MaterialTypedId}";
    }
}
