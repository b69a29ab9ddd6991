/*
 * A composition row keyed material first: Id joins the material typed id and RecipeId with a pipe,
 * and EntityTypedId names the recipe as a typed id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingChangeCompositionPerMaterialRow : BatchProcessingChangeCompositionMaterialRow
    {
        public NorrorelTypedId EntityTypedId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, RecipeId);

        public override string Id => $"{MaterialTypedId}|{RecipeId}";
    }
}
